// Stand-in for the EWS managed API's ExchangeService and its small companion types: requests go to the
// local mailbox store (MailStore.cs), not to a server.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public interface ITraceListener
    {
        void Trace(string traceType, string traceMessage);
    }

    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

    public abstract class ExchangeCredentials
    {
    }

    public class WebCredentials : ExchangeCredentials
    {
        public WebCredentials(string username, string password)
        {
            User = username;
            Password = password;
        }

        internal string User { get; }
        internal string Password { get; }
    }

    public class ImpersonatedUserId
    {
        public ImpersonatedUserId(ConnectingIdType idType, string id)
        {
            IdType = idType;
            Id = id;
        }

        public ConnectingIdType IdType { get; set; }
        public string Id { get; set; }
    }

    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(string message) : base(message)
        {
        }
    }

    public class ServiceResponseException : Exception
    {
        public ServiceResponseException(string message) : base(message)
        {
        }
    }

    public class ExchangeService
    {
        public ITraceListener TraceListener { get; set; }
        public TraceFlags TraceFlags { get; set; }
        public bool TraceEnabled { get; set; }
        public ExchangeCredentials Credentials { get; set; }
        public Uri Url { get; set; }
        public ImpersonatedUserId ImpersonatedUserId { get; set; }

        // Every mailbox is served by the local store: the autodiscovered URL names it.
        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            // The URL is a local path that ignores the address, and the redirection callback is
            // never called; the library's AutodiscoverUrl asks the Autodiscover service and uses
            // the callback to approve redirects.
            Url = new Uri(Path.Combine(MailStore.Root, "EWS", "Exchange.asmx"));
            Trace("AutodiscoverResponse", emailAddress + " -> " + Url);
        }

        /// <summary>
        /// The scope, returnContactDetails and the property set are ignored: any mailbox folder
        /// whose address or local part starts with the text, ignoring case, is a match, unlike the
        /// library, which asks the server to resolve the name.
        /// </summary>
        public NameResolutionCollection ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails, PropertySet contactDataPropertySet)
        {
            MailStore.Authorize(this, null);
            var text = nameToResolve.StartsWith("SMTP:", StringComparison.OrdinalIgnoreCase) ? nameToResolve.Substring(5) : nameToResolve;
            var result = new NameResolutionCollection();
            foreach (var dir in Directory.GetDirectories(MailStore.MailboxesRoot).OrderBy(d => d, StringComparer.Ordinal))
            {
                var address = Path.GetFileName(dir);
                if (address.StartsWith(text, StringComparison.OrdinalIgnoreCase) || address.Split('@')[0].StartsWith(text, StringComparison.OrdinalIgnoreCase))
                {
                    var contact = new Contact(this) { Alias = address.Split('@')[0], DisplayName = address };
                    result.Add(new NameResolution(new Mailbox(address) { MailboxType = Data.MailboxType.Mailbox }, contact));
                }
            }

            Trace("EwsResponse", "ResolveName " + nameToResolve + ": " + result.Count);
            return result;
        }

        public ServiceResponseCollection<GetItemResponse> BindToItems(IEnumerable<ItemId> itemIds, PropertySet propertySet)
        {
            var responses = new ServiceResponseCollection<GetItemResponse>();
            foreach (var id in itemIds)
            {
                MailStore.Authorize(this, new Mailbox(MailStore.MailboxOfId(id.UniqueId)));
                responses.Add(new GetItemResponse(MailStore.LoadItem(this, id)));
            }

            return responses;
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view)
        {
            return Folder.Bind(this, parentFolderId).FindFolders(view);
        }

        public FindFoldersResults FindFolders(WellKnownFolderName parentFolderName, FolderView view)
        {
            return FindFolders(new FolderId(parentFolderName), view);
        }

        internal void Trace(string traceType, string message)
        {
            // TraceFlags is never checked, so every trace type reaches the listener, where the
            // library passes on only the types among those flags.
            if (TraceEnabled && TraceListener != null)
            {
                TraceListener.Trace(traceType, message);
            }
        }
    }

    public class Mailbox
    {
        public Mailbox(string smtpAddress)
        {
            Address = smtpAddress;
        }

        public string Address { get; set; }
        public MailboxType? MailboxType { get; set; }
    }

    public class NameResolution
    {
        internal NameResolution(Mailbox mailbox, Contact contact)
        {
            Mailbox = mailbox;
            Contact = contact;
        }

        public Mailbox Mailbox { get; }
        public Contact Contact { get; }
    }

    public class NameResolutionCollection : IEnumerable<NameResolution>
    {
        private readonly List<NameResolution> items = new List<NameResolution>();

        public int Count => items.Count;

        internal void Add(NameResolution resolution) => items.Add(resolution);

        public IEnumerator<NameResolution> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GetItemResponse
    {
        internal GetItemResponse(Item item)
        {
            Item = item;
        }

        public Item Item { get; }
    }

    public class ServiceResponseCollection<TResponse> : IEnumerable<TResponse>
    {
        private readonly List<TResponse> responses = new List<TResponse>();

        public int Count => responses.Count;

        internal void Add(TResponse response) => responses.Add(response);

        public IEnumerator<TResponse> GetEnumerator() => responses.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
