using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Microsoft.Exchange.WebServices.Data;
using Ionic.Zip;
using ZipFile = Ionic.Zip.ZipFile;
using glib.Email;
using System.Linq;
using System.Xml;
using System.Net;
using System.Net.Mail;
using System.Collections.Generic;
using System.Net.Security;
using System.Management.Automation;
using System.Collections.ObjectModel;
using System.Security;
using System.Management.Automation.Runspaces;
using System.Text.RegularExpressions;
namespace office365lib
{
    /// <summary>
    /// The host-facing methods ListMailboxSMTP, Dorestore, checkforcancel and DobackupEWS are
    /// instance methods, but the work they start runs through static members and static fields. Two
    /// backups in one process therefore share the same archive path, counters and id map.
    /// </summary>
    public class office365bkp
    {
        /// <summary>
        /// Directory of the loaded assembly, computed once when the type is first touched; the
        /// trace, credential and temp files are placed relative to this same directory by other
        /// methods, which compute it again themselves.
        /// </summary>
        public static string temppath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Path of the archive that every backup writer appends to. backupmailbox sets it from its
        /// destination argument, and writemailbytearray replaces it with a new .ofl name when the
        /// current file grows past 1000 MiB. write_todestination and writemailbytearray ignore
        /// their own destination parameters and use this field instead.
        /// </summary>
        public static string destination_temp;
        /// <summary>
        /// Restore-side cache from a backslash-separated folder path to the Folder found or created
        /// for it, so each distinct path is searched or created on the server once per process.
        /// Keys are compared as exact strings, so paths differing only in letter case are cached
        /// separately.
        /// </summary>
        public static Hashtable folderhash = new Hashtable();

        /// <summary>
        /// Maps each archive entry name, such as "Inbox/Hello-&lt;stamp&gt;0.eml", to the EWS
        /// UniqueId of the item it came from. writemailbytearray adds a pair when the id is longer
        /// than 10 characters; backupmailbox merges it with an existing Metadata.txt and writes it
        /// back out. Nothing in this class clears it, so entries from earlier mailboxes in the same
        /// process stay in it.
        /// </summary>
        public static Hashtable Guid_hash = new Hashtable();
        /// <summary>
        /// Base directory for the trace log and for the cancel and error files. It is set from
        /// get_iblocalpath by ListEWS_SMTP and DobackupEWS; when it is still shorter than two
        /// characters, Write_trace replaces it with the assembly directory.
        /// </summary>
        public static string filepath_trace = "";

        /// <summary>
        /// Restore-side map looked up with the zipfilename argument of each uploader. A non-null
        /// string value is taken as the id of an item already on the server, which is then bound
        /// and updated rather than created.
        /// </summary>
        public static Hashtable Guid_restore = new Hashtable();
        public long sizeofzip;
        private long lSave;
        /// <summary>
        /// Suffix for the next rolled-over archive. It starts at 1; each rollover in
        /// writemailbytearray uses the current value in the new name and then increments it, giving
        /// "_1.ofl", "_2.ofl" and so on.
        /// </summary>
        public static long countzip = 1;
        /// <summary>
        /// Appended to the timestamp that makes each entry name unique. writemailbytearray reads
        /// it, increments it before writing and sets it back to 0 after a successful Save; so after
        /// a normal write the next name ends in "0", and it ends in a higher digit only after
        /// writes that failed before their Save.
        /// </summary>
        public static int zipcount = 0;
        /// <summary>
        /// Keys of the intermediate dictionary filled while a vCard file is parsed.
        /// ImportContactDetails adds values under these keys and CreateContact maps each key onto
        /// the matching Contact property or address field.
        /// </summary>
        public enum ContactSchemaProperties
        {
            Surname,
            GivenName,
            DisplayName,
            CompanyName,
            Companies,
            Department,
            JobTitle,
            BusinessPhone,
            BusinessPhone2,
            HomePhone,
            HomePhone2,
            MobilePhone,
            BusinessAddressStreet,
            BusinessAddressCity,
            BusinessAddressState,
            BusinessAddressPostalCode,
            BusinessAddressCountryOrRegion,
            OfficeLocation,
            HomeAddressStreet,
            HomeAddressCity,
            HomeAddressState,
            HomeAddressPostalCode,
            HomeAddressCountryOrRegion,
            OtherAddressStreet,
            OtherAddressCity,
            OtherAddressState,
            OtherAddressPostalCode,
            OtherAddressCountryOrRegion,
            EmailAddress1,
            EmailAddress2,
            EmailAddress3,
            Photo,
            Birthday
        }
        /// <summary>
        /// Helpers that take one vCard property, split into the name before the first colon and the
        /// value after it, and add values to the contact dictionary. Dictionary.Add throws when a
        /// key is already present, so a property seen more times than there are slots throws;
        /// ImportContactDetail catches that and drops only that property.
        /// </summary>
        public static class ImportContactDetails
        {
            /// <summary>
            /// The type is the text between the first and second '=' of the property name;
            /// "TEL;TYPE=WORK" gives "WORK". A name with no '=' throws IndexOutOfRangeException
            /// here. Types not listed in the switch (for example "PAGER") are ignored.
            /// </summary>
            public static void ImportTelephone(Dictionary<ContactSchemaProperties, string> contactInfo, string keyName, string keyValue)
            {
                string phoneType = keyName.Split(new char[] { '=' })[1];
                switch (phoneType)
                {
                    case "WORK":
                        // The first WORK number becomes BusinessPhone and the second
                        // BusinessPhone2; a third WORK number hits the duplicate key on Add and
                        // throws.
                        if (!contactInfo.ContainsKey(ContactSchemaProperties.BusinessPhone))
                        {
                            contactInfo.Add(ContactSchemaProperties.BusinessPhone, keyValue);
                        }
                        else
                        {
                            contactInfo.Add(ContactSchemaProperties.BusinessPhone2, keyValue);
                        }
                        break;
                    case "HOME":
                    // "HOME,FAX" shares the home slots, but uploaditemcontact handles
                    // "TEL;TYPE=HOME,FAX" itself before calling ImportContactDetail, so such lines
                    // do not reach this branch from there.
                    case "HOME,FAX":
                        if (!contactInfo.ContainsKey(ContactSchemaProperties.HomePhone))
                        {
                            contactInfo.Add(ContactSchemaProperties.HomePhone, keyValue);
                        }
                        else
                        {
                            contactInfo.Add(ContactSchemaProperties.HomePhone2, keyValue);
                        }
                        break;
                    case "CELL":
                        // A single mobile slot: a second CELL number throws on the duplicate key
                        // and is dropped by the caller.
                        contactInfo.Add(ContactSchemaProperties.MobilePhone, keyValue);
                        break;
                }
            }
            /// <summary>
            /// The ADR value follows the vCard order: post-office box; extended address; street;
            /// locality; region; postal code; country. Fields from index 2 on are mapped to the
            /// five keys of the chosen group through part - 2. For example, ";Room 4;1 Main
            /// St;Town;ST;12345;Land" gives Street "1 Main St", City "Town", State "ST", PostalCode
            /// "12345", CountryOrRegion "Land". Address types other than the five listed return
            /// without adding anything.
            /// </summary>
            public static void ImportAddress(Dictionary<ContactSchemaProperties, string> contactInfo, string keyName, string keyValue)
            {
                string addressType = keyName.Split(new char[] { '=' })[1];
                string[] parts;
                ContactSchemaProperties[] addressKeys;
                switch (addressType)
                {
                    case "WORK":
                    case "WORK,PREF":
                        parts = keyValue.Split(new char[] { ';' });
                        if (parts.Length >= 1)
                        {
                            // For work addresses, the extended-address field (index 1, "Room 4" in
                            // the example above) is stored as OfficeLocation; uploaditemcontact
                            // later writes it as a string extended property.
                            contactInfo.Add(ContactSchemaProperties.OfficeLocation, parts[1]);
                        }
                        addressKeys = new ContactSchemaProperties[] { ContactSchemaProperties.BusinessAddressStreet, ContactSchemaProperties.BusinessAddressCity, ContactSchemaProperties.BusinessAddressState, ContactSchemaProperties.BusinessAddressPostalCode, ContactSchemaProperties.BusinessAddressCountryOrRegion };
                        break;
                    case "HOME,PREF":
                    case "HOME":
                        parts = keyValue.Split(new char[] { ';' });
                        addressKeys = new ContactSchemaProperties[] { ContactSchemaProperties.HomeAddressStreet, ContactSchemaProperties.HomeAddressCity, ContactSchemaProperties.HomeAddressState, ContactSchemaProperties.HomeAddressPostalCode, ContactSchemaProperties.HomeAddressCountryOrRegion };
                        break;
                    case "POSTAL":
                        parts = keyValue.Split(new char[] { ';' });
                        addressKeys = new ContactSchemaProperties[] { ContactSchemaProperties.OtherAddressStreet, ContactSchemaProperties.OtherAddressCity, ContactSchemaProperties.OtherAddressState, ContactSchemaProperties.OtherAddressPostalCode, ContactSchemaProperties.OtherAddressCountryOrRegion };
                        break;
                    default:
                        return;
                }
                // With more than seven fields, addressKeys[5] is out of range: the first five
                // values are already added when the exception leaves the method.
                for (int part = 2; part < parts.Length; part++)
                {
                    contactInfo.Add(addressKeys[part - 2], parts[part]);
                }
            }
            /// <summary>
            /// The TYPE in keyName is not looked at; addresses fill EmailAddress1, 2 and 3 in the
            /// order they appear. A fourth address throws on the duplicate EmailAddress3 key and is
            /// dropped by the caller.
            /// </summary>
            public static void ImportEmail(Dictionary<ContactSchemaProperties, string> contactInfo, string keyName, string keyValue)
            {
                if (!contactInfo.ContainsKey(ContactSchemaProperties.EmailAddress1))
                {
                    contactInfo.Add(ContactSchemaProperties.EmailAddress1, keyValue);
                }
                else if (!contactInfo.ContainsKey(ContactSchemaProperties.EmailAddress2))
                {
                    contactInfo.Add(ContactSchemaProperties.EmailAddress2, keyValue);
                }
                else
                {
                    contactInfo.Add(ContactSchemaProperties.EmailAddress3, keyValue);
                }
            }
            /// <summary>
            /// Only PHOTO properties whose name contains "ENCODING" (inline base64 data) are
            /// imported. The base64 text is the value on the property line plus each following
            /// folded line, trimmed and joined, up to the first line containing ':', which is the
            /// next property.
            /// </summary>
            public static void ImportPhoto(Dictionary<ContactSchemaProperties, string> contactInfo, string keyName, StreamReader reader, string keyvalue = "")
            {
                StringBuilder photoData = new StringBuilder();
                // Photos given without ENCODING, such as a URI value, are skipped, so no Photo key
                // is added.
                if (!keyName.Contains("ENCODING"))
                {
                    return;
                }
                if (keyvalue.Length > 0)
                {
                    photoData.Append(keyvalue.Trim());
                }
                string line = reader.ReadLine();
                bool nextPropertyFound = false;
                long nextPropertyPosition = 0;
                // Each pass appends one continuation line. Because StreamReader reads ahead, by
                // the time the next property line is seen the reader is already past it; the
                // repositioning below lets the caller's loop read that line again.
                while (!line.Contains(":"))
                {
                    photoData.Append(line.Trim());
                    line = reader.ReadLine();
                    if (line.Contains(":"))
                    {
                        nextPropertyFound = true;
                        // Fallback position: the underlying stream position, which can lie far
                        // beyond the line because of read-ahead buffering.
                        nextPropertyPosition = reader.BaseStream.Position;
                        reader.BaseStream.Seek(0, SeekOrigin.Begin);
                        reader.DiscardBufferedData();
                        string wholeCard = reader.ReadToEnd();
                        if (wholeCard.Length > 0)
                        {
                            // Rereads the whole card from the start and searches for the next
                            // property's text. The first match wins, so if an identical line
                            // appears earlier in the card, that earlier position is used.
                            long lineIndex = wholeCard.IndexOf(line, 0);
                            if (lineIndex > 0)
                            {
                                nextPropertyPosition = lineIndex;
                            }
                            nextPropertyFound = true;
                        }
                    }
                }
                if (nextPropertyFound)
                {
                    try
                    {
                        if (nextPropertyPosition > 0)
                        {
                            // DiscardBufferedData must run before Seek; otherwise the reader would
                            // keep serving characters from its old buffer instead of from the new
                            // position.
                            reader.DiscardBufferedData();
                            reader.BaseStream.Seek(nextPropertyPosition, SeekOrigin.Begin);
                        }
                    }
                    catch (Exception exc) { }
                }
                if (photoData.Length > 0)
                {
                    // Stored as the joined base64 string; CreateContact decodes it with
                    // Convert.FromBase64String.
                    contactInfo.Add(ContactSchemaProperties.Photo, photoData.ToString());
                }
            }
        }
        /// <summary>
        /// Maps an address field key onto the matching member of a PhysicalAddressEntry. Business,
        /// home and other keys write the same members, so the caller decides which group it fills
        /// by passing that group's entry object.
        /// </summary>
        public static class SetContactDetails
        {
            public static void SetAddress(ContactSchemaProperties key, string keyValue, PhysicalAddressEntry addressEntry)
            {
                switch (key)
                {
                    case ContactSchemaProperties.BusinessAddressStreet:
                    case ContactSchemaProperties.HomeAddressStreet:
                    case ContactSchemaProperties.OtherAddressStreet:
                        addressEntry.Street = keyValue;
                        break;
                    case ContactSchemaProperties.BusinessAddressCity:
                    case ContactSchemaProperties.HomeAddressCity:
                    case ContactSchemaProperties.OtherAddressCity:
                        addressEntry.City = keyValue;
                        break;
                    case ContactSchemaProperties.BusinessAddressState:
                    case ContactSchemaProperties.HomeAddressState:
                    case ContactSchemaProperties.OtherAddressState:
                        addressEntry.State = keyValue;
                        break;
                    case ContactSchemaProperties.BusinessAddressPostalCode:
                    case ContactSchemaProperties.HomeAddressPostalCode:
                    case ContactSchemaProperties.OtherAddressPostalCode:
                        addressEntry.PostalCode = keyValue;
                        break;
                    case ContactSchemaProperties.BusinessAddressCountryOrRegion:
                    case ContactSchemaProperties.HomeAddressCountryOrRegion:
                    case ContactSchemaProperties.OtherAddressCountryOrRegion:
                        addressEntry.CountryOrRegion = keyValue;
                        break;
                }
            }
        }
        /// <summary>
        /// Win32 functions that write and read values in INI-style profile files.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern long WritePrivateProfileString(string section,
            string key, string val, string filePath);
        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileString(string section,
                 string key, string def, StringBuilder retVal, int size, string filePath);
        /// <summary>
        /// Copies the parsed vCard dictionary onto newContact, which uploaditemcontact has already
        /// bound from the server or created, then stores it in folderid. Address fields are
        /// gathered into up to three PhysicalAddressEntry objects, each created on its first field,
        /// and attached after the loop so each group is assigned once. Any exception in the loop,
        /// such as bad photo data, leaves this method before Save, and uploaditemcontact's catch
        /// then drops the whole contact.
        /// </summary>
        static void CreateContact(ExchangeService service, Dictionary<ContactSchemaProperties, string> contactInfo, FolderId folderid, ref Contact newContact, string zipfilename = "")
        {

            PhysicalAddressEntry businessAddressEntry = null;
            PhysicalAddressEntry homeAddressEntry = null;
            PhysicalAddressEntry otherAddressEntry = null;

            foreach (ContactSchemaProperties key in contactInfo.Keys)
            {
                switch (key)
                {
                    case ContactSchemaProperties.Surname:
                        newContact.Surname = contactInfo[key];
                        break;
                    case ContactSchemaProperties.GivenName:
                        newContact.GivenName = contactInfo[key];
                        break;
                    case ContactSchemaProperties.DisplayName:
                        newContact.DisplayName = contactInfo[key];
                        break;
                    case ContactSchemaProperties.JobTitle:
                        newContact.JobTitle = contactInfo[key];
                        break;
                    case ContactSchemaProperties.Birthday:
                        DateTime dob;
                        
                        // A birthday that DateTime.TryParse cannot read sets Birthday to null
                        // instead of leaving the bound value.
                        newContact.Birthday = DateTime.TryParse(contactInfo[key],out dob) ? dob : new DateTime?();
                        break;
                    case ContactSchemaProperties.CompanyName:
                        newContact.CompanyName = contactInfo[key];
                        break;
                    case ContactSchemaProperties.Companies:
                        // Companies is replaced by a one-element list, so companies already on a
                        // bound contact are dropped.
                        StringList comp = new StringList();
                        comp.Add(contactInfo[key]);
                        newContact.Companies = comp;

                        break;
                    case ContactSchemaProperties.Department:
                        newContact.Department = contactInfo[key];
                        break;
                    case ContactSchemaProperties.EmailAddress1:
                        newContact.EmailAddresses[EmailAddressKey.EmailAddress1] = contactInfo[key];
                        break;
                    case ContactSchemaProperties.EmailAddress2:
                        newContact.EmailAddresses[EmailAddressKey.EmailAddress2] = contactInfo[key];
                        break;
                    case ContactSchemaProperties.EmailAddress3:
                        newContact.EmailAddresses[EmailAddressKey.EmailAddress3] = contactInfo[key];
                        break;
                    case ContactSchemaProperties.BusinessAddressStreet:
                    case ContactSchemaProperties.BusinessAddressCity:
                    case ContactSchemaProperties.BusinessAddressState:
                    case ContactSchemaProperties.BusinessAddressPostalCode:
                    case ContactSchemaProperties.BusinessAddressCountryOrRegion:
                        if (businessAddressEntry == null)
                        {
                            businessAddressEntry = new PhysicalAddressEntry();
                        }
                        SetContactDetails.SetAddress(key, contactInfo[key], businessAddressEntry);
                        break;
                    case ContactSchemaProperties.HomeAddressStreet:
                    case ContactSchemaProperties.HomeAddressCity:
                    case ContactSchemaProperties.HomeAddressState:
                    case ContactSchemaProperties.HomeAddressPostalCode:
                    case ContactSchemaProperties.HomeAddressCountryOrRegion:

                        if (homeAddressEntry == null)
                        {
                            homeAddressEntry = new PhysicalAddressEntry();
                        }
                        SetContactDetails.SetAddress(key, contactInfo[key], homeAddressEntry);
                        break;
                    case ContactSchemaProperties.OtherAddressStreet:
                    case ContactSchemaProperties.OtherAddressCity:
                    case ContactSchemaProperties.OtherAddressState:
                    case ContactSchemaProperties.OtherAddressPostalCode:
                    case ContactSchemaProperties.OtherAddressCountryOrRegion:
                        if (otherAddressEntry == null)
                        {
                            otherAddressEntry = new PhysicalAddressEntry();
                        }
                        SetContactDetails.SetAddress(key, contactInfo[key], otherAddressEntry);
                        break;
                    case ContactSchemaProperties.BusinessPhone:
                        newContact.PhoneNumbers[PhoneNumberKey.BusinessPhone] = contactInfo[key];
                        break;
                    case ContactSchemaProperties.BusinessPhone2:
                        newContact.PhoneNumbers[PhoneNumberKey.BusinessPhone2] = contactInfo[key];
                        break;
                    case ContactSchemaProperties.HomePhone:
                        newContact.PhoneNumbers[PhoneNumberKey.HomePhone] = contactInfo[key];
                        break;
                    case ContactSchemaProperties.HomePhone2:
                        newContact.PhoneNumbers[PhoneNumberKey.HomePhone2] = contactInfo[key];
                        break;
                    case ContactSchemaProperties.MobilePhone:
                        newContact.PhoneNumbers[PhoneNumberKey.MobilePhone] = contactInfo[key];
                        break;
                    case ContactSchemaProperties.Photo:
                        string filepath;
                         filepath = contactInfo[key];
                        
                        String b64;
                        b64 = filepath;
                        // Decodes the base64 text gathered by ImportPhoto. Invalid base64 throws
                        // FormatException, which ends CreateContact before Save.
                        byte[] fileobj = Convert.FromBase64String(b64);
                        
                        
                        newContact.SetContactPicture(fileobj);
                        break;



                }

            }

            PhysicalAddressEntry currentEntry = new PhysicalAddressEntry();
            if (businessAddressEntry != null)
            {
                // Each group is attached only if at least one of its fields appeared; groups
                // missing from the card keep whatever the bound contact already had.
                newContact.PhysicalAddresses[PhysicalAddressKey.Business] = businessAddressEntry;
            }
            if (homeAddressEntry != null)
            {
                newContact.PhysicalAddresses[PhysicalAddressKey.Home] = homeAddressEntry;
            }
            if (otherAddressEntry != null)
            {
                newContact.PhysicalAddresses[PhysicalAddressKey.Other] = otherAddressEntry;
            }
            // Overrides the SurnameCommaGivenName mapping that uploaditemcontact set just before
            // calling this method.
            newContact.FileAsMapping = FileAsMapping.SurnameGivenNameMiddleSuffix;

         


            try
            {
                // Save creates the contact in folderid. EWS rejects Save on an item that already
                // has an id, which is the case for a contact bound through Guid_restore, so the
                // catch then writes the changes with Update and lets the server resolve conflicts.
                newContact.Save(folderid);
            }
            catch (Exception caughtIOException)
            {
                newContact.Update(ConflictResolutionMode.AutoResolve);
            }

        }
        /// <summary>
        /// Sends one vCard property to the matching importer by the prefix of its name. "Names" is
        /// not a vCard name: uploaditemcontact uses that key for the N property. Each branch has
        /// its own try, so a duplicate key or a malformed value loses only that property.
        /// </summary>
        static void ImportContactDetail(Dictionary<ContactSchemaProperties, string> contactInfo, string keyName, string keyValue, StreamReader reader)
        {
            if (keyName.StartsWith("Names"))
            {
                try
                {

                    string[] names = keyValue.Split(new char[] { ';' });
                    // "Doe;John;;;" gives Surname "Doe" and GivenName "John"; a value with no ';'
                    // adds nothing.
                    if (names.Length >= 2)
                    {
                        contactInfo.Add(ContactSchemaProperties.Surname, names[0]);
                        contactInfo.Add(ContactSchemaProperties.GivenName, names[1]);
                    }
                }
                catch (Exception caughtIOException)
                {
                }
            }
            else if (keyName.StartsWith("FN"))
            {
                try
                {

                    contactInfo.Add(ContactSchemaProperties.DisplayName, keyValue);
                }
                catch (Exception caughtIOException)
                {
                }
            }
            else if (keyName.StartsWith("ORG"))
            {
                try
                {
                    // ORG is "company;department". The company goes to both CompanyName and
                    // Companies. For a value with no ';', namesp[1] throws after those two keys
                    // were added, so they remain and the department is left unset.
                    string[] namesp = keyValue.Split(new char[] { ';' });
                    contactInfo.Add(ContactSchemaProperties.CompanyName, namesp[0]);
                    contactInfo.Add(ContactSchemaProperties.Companies, namesp[0]);
                    contactInfo.Add(ContactSchemaProperties.Department, namesp[1]);
                }
                catch (Exception caughtIOException)
                {
                }
            }
            else if (keyName.StartsWith("TITLE"))
            {
                try
                {

                    contactInfo.Add(ContactSchemaProperties.JobTitle, keyValue);
                }
                catch (Exception caughtIOException)
                {
                }
            }
            else if (keyName.StartsWith("PHOTO"))
            {
                try
                {
                    // ImportPhoto may reposition the reader, so the caller's next ReadLine
                    // continues at the property after the photo data.
                    ImportContactDetails.ImportPhoto(contactInfo, keyName, reader, keyValue);
                }
                catch (Exception caughtIOException)
                {
                }
            }
            else if (keyName.StartsWith("TEL"))
            {
                try
                {
                    ImportContactDetails.ImportTelephone(contactInfo, keyName, keyValue);
                }
                catch (Exception caughtIOException)
                {
                }
            }
            else if (keyName.StartsWith("ADR"))
            {
                try
                {
                    ImportContactDetails.ImportAddress(contactInfo, keyName, keyValue);
                }
                catch (Exception caughtIOException)
                {
                }
            }
            else if (keyName.StartsWith("EMAIL"))
            {
                try
                {
                    ImportContactDetails.ImportEmail(contactInfo, keyName, keyValue);
                }
                catch (Exception caughtIOException)
                {
                }
            }
        }
        private static bool RedirectionCallback(string url)
        {
            // Return true if the URL is an HTTPS URL.
            return url.ToLower().StartsWith("https://");
        }
        /// <summary>
        /// Server certificate callback installed process-wide by ListEWS_SMTP through
        /// ServicePointManager. It returns true only when sslPolicyErrors is None; every other path
        /// below ends in return false.
        /// </summary>
        public static bool CertificateValidationCallBack(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // If the certificate is a valid, signed certificate, return true.
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }
            // If there are errors in the certificate chain, look at each error to determine the cause.
            if ((sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                if (chain != null && chain.ChainStatus != null)
                {
                    foreach (System.Security.Cryptography.X509Certificates.X509ChainStatus status in chain.ChainStatus)
                    {
                        // Skipping the untrusted-root status of a self-signed certificate only
                        // moves the loop on; after the loop the method still returns false.
                        if ((certificate.Subject == certificate.Issuer) && (status.Status == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.UntrustedRoot))
                        {
                            continue;
                        }
                        else
                        {
                            if (status.Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NoError)
                            {
                                // If there are any other errors in the certificate chain, the certificate is invalid,
                                // so the method returns false.
                                return false;
                            }
                        }
                    }

                }

                // When processing reaches this line, the certificate chain still has errors, such as
                // untrusted root errors for self-signed certificates. These certificates are not
                // trusted, so return false.
                return false;
            }
            else
            {
                // In all other cases, return false.
                return false;
            }

        }
        /// <summary>
        /// Lists mailbox addresses through remote PowerShell to Exchange Online. It returns the
        /// PrimarySmtpAddress of each mailbox, leaving out those starting with
        /// "discoverysearchmailbox" (case-insensitive). On any failure it returns what was
        /// collected so far, possibly an empty list, which ListallSMTPaddress takes as the cue to
        /// fall back to EWS.
        /// </summary>
        public static List<string> ListMailboxesNew(string username,string password)
        {
            List<string> email_users_array = new List<string>();

            

            try
            {
                
                // Sets the execution policy in a local runspace; a failure is only logged, and the
                // remote listing below runs either way.
                using (PowerShell ps = PowerShell.Create())
                {
                    string cmd1 = "Set-ExecutionPolicy RemoteSigned";
                    ps.AddScript(cmd1);
                    ps.Invoke();
                }
            }
            catch (Exception ex)
            {
                
                Write_trace("Error in Set-ExecutionPolicy" + ex.ToString());       

            }
            try
            {

                // PSCredential takes the password as a SecureString, so it is copied in one
                // character at a time.
                SecureString all_chars = new SecureString();
                var pwd = password;
                foreach (char c in pwd)
                {
                    all_chars.AppendChar(c);
                }
                Collection<PSObject> PSOutput;
                var cred = new PSCredential(username, all_chars);
                WSManConnectionInfo connectionInfo = null;
                connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/")
                                                            , "http://schemas.microsoft.com/powershell/Microsoft.Exchange"
                                                            , cred);
                // Basic authentication with the given user name and password over the WSMan
                // connection.
                connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                // Both checks stay on, so the server certificate's chain and host name are
                // validated for this connection.
                connectionInfo.SkipCACheck = false;
                connectionInfo.SkipCNCheck = false;
                connectionInfo.MaximumConnectionRedirectionCount = 25;

                Runspace currentRunspace = RunspaceFactory.CreateRunspace(connectionInfo);
                currentRunspace.Open();

                //create a command object referring to the PS command for listing mailboxes
                Command getmailbox = new Command("get-mailbox");
                // Without ResultSize Unlimited, get-mailbox returns only its default-sized first
                // page of results.
                getmailbox.Parameters.Add("ResultSize", "Unlimited");

                PowerShell pipeLineObject = PowerShell.Create(); pipeLineObject.Runspace = currentRunspace;
                //add the command to our pipeline
                pipeLineObject.Commands.AddCommand(getmailbox);

                //execute the pipeline and save the result in a disposable variable
                PSOutput = pipeLineObject.Invoke();


                foreach (PSObject details in PSOutput)
                {

                    try
                    {
                        string identities = "discoverysearchmailbox";
                        // An object without a PrimarySmtpAddress member throws here; the inner
                        // catch skips that object and keeps the others.
                        string usersidentity = details.Members["PrimarySmtpAddress"].Value.ToString();
                        if (!usersidentity.ToLower().ToString().StartsWith(identities))
                        {

                            Write_trace("Mailbox Listing from runspace" + usersidentity);
                            email_users_array.Add(usersidentity);

                        }
                    }
                    catch (Exception exx)
                    {

                    }
                }

                pipeLineObject.Runspace.Close();
                pipeLineObject.Runspace.Dispose();
                pipeLineObject.Stop();
                pipeLineObject.Dispose();
                currentRunspace.Close();



            }
            catch (Exception exc) { Write_trace("Error " + exc.ToString()); }

            return email_users_array;


        }

        /// <summary>
        /// Returns the mailbox addresses of the tenant, first through ListMailboxesNew. Only when
        /// that yields nothing does it resolve "SMTP:" against the directory through EWS and keep
        /// entries that have an alias and a mailbox type of "Mailbox". Errors go into the error
        /// argument, and the addresses gathered up to the failure are returned.
        /// </summary>
        public static List<string> ListallSMTPaddress(ref ExchangeService obj_service, string username, string password, ref string error)
        {

            List<string> email_users_array = new List<string>();
            List<string> list_done = new List<string>();
            int count_search = 0;

            try
            {
                list_done = ListMailboxesNew(username, password);
                // One address from PowerShell is enough to skip the EWS path, and the PowerShell
                // list is returned as is.
                if (list_done.Count >= 1)
                {
                    Write_trace("Listing from powershell");
                    return list_done;
                }
                PropertySet set1 = new PropertySet(BasePropertySet.FirstClassProperties);

                // DirectoryOnly searches the address book, not the user's contacts; the true
                // argument requests contact data, so resolution.Contact is filled in.
                NameResolutionCollection col1 = obj_service.ResolveName("SMTP:", ResolveNameSearchLocation.DirectoryOnly, true, set1);


                foreach (NameResolution resolution in col1)
                {
                   

                    if (resolution.Contact.Alias != null)
                    {
                        count_search++;
                        MailboxType? m_mailboxtype = resolution.Mailbox.MailboxType;
                        // A resolution whose mailbox type is null throws at .Value; that ends the
                        // loop, and the outer catch returns the addresses gathered up to that
                        // point.
                        string mailboxtyoestring = m_mailboxtype.Value.ToString();
                        if (mailboxtyoestring.ToLower().ToString() == "mailbox")
                        {
                            
                            email_users_array.Add(resolution.Mailbox.Address);
                            Write_trace("Mailbox Listing :" + resolution.Mailbox.Address);
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                error = ex.ToString();

            }
            return email_users_array;
        }

        /// <summary>
        /// Lists mailboxes for a host. It installs the certificate callback for the whole process,
        /// turns off Expect: 100-continue, points trace output at the local service path, logs in
        /// while impersonating username, and lists with the administrator's credentials. An empty
        /// list is returned when login365 reports false or an exception occurs.
        /// </summary>
        public static List<string> ListEWS_SMTP(string global_administrator, string username, string password, ref ExchangeService service, ref Mailbox gpmailbox, ref FolderId folder_id, ref string error)
        {
            ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;
            ServicePointManager.Expect100Continue = false;
            List<string> users_adlist = new List<string>();
            filepath_trace = get_iblocalpath();

            try
            {
                bool authorized_user = login365(global_administrator, username, password, ref service, ref gpmailbox, ref folder_id, ref error);
                if (authorized_user)
                {
                    // The administrator account is passed as the PowerShell user, not the
                    // impersonated username.
                    users_adlist = ListallSMTPaddress(ref service, global_administrator, password, ref error);
                }
            }
            catch (Exception exc)
            {

                error = exc.Message;
            }
            return users_adlist;
        }
        /// <summary>
        /// Instance wrapper for hosts: creates throwaway service, mailbox and folder references for
        /// ListEWS_SMTP's ref parameters and returns only the list.
        /// </summary>
        public List<string> ListMailboxSMTP(string global_administrator, string username, string password, ref string error, string exportJsonAuthPath = "")
        {
            List<string> users_adlist = new List<string>();
            try
            {
                ExchangeService obj_service = null; Mailbox gpmailbox = null; FolderId folder_id = null;
                users_adlist = ListEWS_SMTP(global_administrator, username, password, ref obj_service, ref gpmailbox, ref folder_id, ref error);
                return users_adlist;
            }
            catch (Exception exc)
            {

                return users_adlist;

            }
        }

        /// <summary>
        /// Creates the EWS service for a backup or restore: administrator credentials, the fixed
        /// Exchange Online EWS endpoint, and impersonation of username. It then binds the mailbox's
        /// message root to prove access. It returns false only when that bind fails, with the
        /// message in error; an exception elsewhere is logged and true is still returned.
        /// </summary>
        public static bool login365(string global_administrator, string username, string password, ref ExchangeService service, ref Mailbox gpmailbox, ref FolderId folder_id, ref string error)
        {

            try
            {
                service = new ExchangeService();

                // Traces every EWS request and response through the assigned TraceListener.
                service.TraceListener = new TraceListener();
                service.TraceFlags = TraceFlags.EwsRequest | TraceFlags.EwsResponse;
                service.TraceEnabled = true;
                service.Credentials = new WebCredentials(global_administrator, password);
                try
                {
                    string urls = "https://outlook.office365.com/EWS/Exchange.asmx";
                    service.Url = new Uri(urls);
                }
                catch (Exception)
                {
                    // Autodiscover runs only when assigning the fixed URL throws, and accepts
                    // redirects only to https URLs.
                    service.AutodiscoverUrl(global_administrator, RedirectionCallback);
                }
                // From here on, each request made through this service acts on username's mailbox,
                // so folder names such as MsgFolderRoot refer to that mailbox.
                service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, username);
                Write_trace("Impersonate login lib");
                gpmailbox = new Mailbox(username);
                // The folder_id and gpmailbox refs are handed back to the caller for later folder
                // access in the same mailbox.
                folder_id = new FolderId(WellKnownFolderName.MsgFolderRoot, gpmailbox);


                Folder curInbox = null;
                try
                {
                    // The first real request: it fails when the credentials are wrong or
                    // impersonation is refused, which is the case that returns false.
                    curInbox = Folder.Bind(service, folder_id);

                }
                catch (Exception ex)
                {
                    error = ex.Message.ToString();
                    Write_trace("Error in login lib" + ex.ToString());
                    return false;
                }
                Console.WriteLine("The " + curInbox.DisplayName + " has " + curInbox.ChildFolderCount + " child folders.");
                curInbox.Load();

                Write_trace("Login root folder loaded Successfully");




            }
            catch (Exception ex)
            {
                Write_trace("Error in login " + ex.ToString());
            }
            return true;


        }

        /// <summary>
        /// Exports a task subfolder and, through recursion, every folder below it, with parentfoler
        /// as the path prefix inside the archive. The paging loop here is the pattern the other
        /// exporters repeat: fetch a page of up to 100 items, batch-bind that page with the needed
        /// properties, and write each item by its class. If the batch bind fails, the same page is
        /// redone one item at a time by Exportonbatchfailure.
        /// </summary>
        private static void recursiveExporttaskITEM(ref ExchangeService service, Folder task, string destination, string parentfoler)
        {
            try
            {
                // Page size 100. With 250 items the loop reads pages at offsets 0, 100 and 200;
                // the last page has 50 items and MoreAvailable is false, which ends the loop.
                ItemView items12 = new ItemView(100);
                int j = 0;
                FindItemsResults<Item> foundTask = null;


                do
                {

                    // FindItems returns only summary properties, not MimeContent, which is why
                    // each page is bound a second time below.
                    foundTask = task.FindItems(items12);

                    // MimeContent has to be requested explicitly here because the export writes
                    // the raw MIME bytes.
                    PropertySet itemProp1 = new PropertySet(ItemSchema.ItemClass, ItemSchema.MimeContent, ItemSchema.Subject, TaskSchema.StartDate, TaskSchema.Owner, TaskSchema.Mileage, ItemSchema.LastModifiedName, TaskSchema.DueDate, TaskSchema.TotalWork, TaskSchema.PercentComplete, TaskSchema.Owner, ItemSchema.LastModifiedName, TaskSchema.Mileage, ItemSchema.ReminderDueBy, ItemSchema.IsReminderSet, ItemSchema.Importance, ItemSchema.Id);
                    ServiceResponseCollection<GetItemResponse> response1 = null;
                    try
                    {
                        // One GetItem call for the whole page. On failure response1 stays null,
                        // and the page is handled item by item.
                        response1 = service.BindToItems(foundTask.Select(item => item.Id), itemProp1);
                    }
                    catch (Exception)
                    {
                        Write_trace("batch item response failed");

                    }

                    if (response1 == null)
                    {
                        Write_trace("Enetred batchfailure update");
                        // j holds the offset of the page just fetched (0 for the first), so the
                        // fallback rereads exactly that page.
                        Exportonbatchfailure(ref service, ref task, j, destination, parentfoler);
                    }
                    else
                    {
                        foreach (GetItemResponse resp in response1)
                        {
                            try
                            {
                                Item it = resp.Item;
                                string ittype1 = it.ItemClass;
                                // Matching by substring in lower case means derived classes go to
                                // the same branch; "IPM.Note.SMIME" is saved as .eml too. Checks
                                // run in order, and the first match wins.
                                if (ittype1.ToLower().Contains("ipm.note"))
                                {

                                    EmailMessage msgemail = (EmailMessage)it;
                                    writemailbytearray(msgemail.MimeContent.Content, msgemail.Subject, ".eml", destination, parentfoler,"",it.Id.UniqueId);
                                }
                                else if (ittype1.ToLower().Contains("ipm.appointment"))
                                {

                                    Exportindividualappointment(ref service, it, ref itemProp1, destination, parentfoler);
                                }
                                else if (ittype1.ToLower().Contains("ipm.contact"))
                                {
                                   
                                    Exportindividualcontact(ref service, it, ref itemProp1, destination, parentfoler);
                                }
                                else if (ittype1.ToLower().Contains("ipm.task"))
                                {

                                    Exportindividualtask(ref service, it, ref itemProp1, destination, parentfoler);
                                }
                                else
                                {
                                    try
                                    {
                                        // Any other class, such as a meeting request, is written
                                        // as .eml if it can be cast to EmailMessage; otherwise it
                                        // is logged as unknown and skipped.
                                        EmailMessage msgemail = (EmailMessage)it;
                                        writemailbytearray(it.MimeContent.Content, it.Subject, ".eml", destination, parentfoler,"",it.Id.UniqueId);
                                    }
                                    catch (Exception exx) { Write_trace("unknown item"); }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failing item, for example a response with no item, is reported
                                // on the console, and the rest of the page goes on.
                                System.Console.WriteLine("Exception while getting a message: {0}", ex.Message);
                            }
                        }
                    }
                    // Advances by the number of items actually returned, not by 100, so a short
                    // page cannot skip items.
                    items12.Offset += foundTask.Items.Count;
                    j = items12.Offset;
                }
                while (foundTask.MoreAvailable);

                // All direct subfolders in one request (the view size is Int32.MaxValue); each is
                // handled completely, including its own subfolders, before the next.
                FindFoldersResults findResults1 = task.FindFolders(new FolderView(Int32.MaxValue));
                foreach (Folder fol in findResults1.Folders)
                {

                    // "//" is used as the separator; writemailbytearray and write_todestination
                    // turn it into "/" before names reach the archive.
                    string folderpath = parentfoler + "//" + fol.DisplayName;
                    // Writes the folder marker (the folder class in fldcls.txt) before the
                    // folder's items, so restore can create the folder with its class.
                    write_todestination(destination, folderpath, fol.FolderClass.ToString());
                    Write_trace("Entered backup mails for folder" + folderpath);
                    recursiveExporttaskITEM(ref service, fol, destination, folderpath);
                }
            }
            catch (Exception errorcatch) { Write_trace("Error " + errorcatch.ToString()); }
        }

        /// <summary>
        /// Exports a top-level IPF.Task folder. Items are filed under the folder's display name,
        /// and each subfolder gets a marker and is passed to recursiveExporttaskITEM. Exceptions
        /// anywhere are logged, and the rest of the folder is dropped.
        /// </summary>
        private static void ExporttaskITEM(ref ExchangeService service, string destination, ref Folder folderid)
        {

            try
            {
                // A fresh bind of the same folder; it is used below only for the display name and
                // the subfolder search.
                Folder task = Folder.Bind(service, folderid.Id);
                ItemView items12 = new ItemView(100);

                FindItemsResults<Item> foundTask = null;
                int j = 0;


                do
                {

                    foundTask = folderid.FindItems(items12);

                    PropertySet itemProp1 = new PropertySet(ItemSchema.MimeContent, ItemSchema.ItemClass, ItemSchema.Subject, TaskSchema.StartDate, TaskSchema.Owner, TaskSchema.Mileage, ItemSchema.LastModifiedName, TaskSchema.DueDate, TaskSchema.TotalWork, TaskSchema.PercentComplete, TaskSchema.Owner, ItemSchema.LastModifiedName, TaskSchema.Mileage, ItemSchema.ReminderDueBy, ItemSchema.IsReminderSet, ItemSchema.Importance);
                    ServiceResponseCollection<GetItemResponse> response1 = null;
                    try
                    {
                        response1 = service.BindToItems(foundTask.Select(item => item.Id), itemProp1);
                    }
                    catch (Exception ex)
                    {

                        Write_trace("batch update failed:" + ex.ToString());
                    }
                    if (response1 == null)
                    {

                        // Items of this folder sit directly under its display name in the archive.
                        Exportonbatchfailure(ref service, ref folderid, j, destination, folderid.DisplayName);
                    }
                    else
                    {

                        foreach (GetItemResponse resp in response1)
                        {
                            try
                            {
                                Item it = resp.Item;
                                string ittype1 = it.ItemClass;
                                if (ittype1.ToLower().Contains("ipm.note"))
                                {

                                    EmailMessage msgemail = (EmailMessage)it;
                                    writemailbytearray(msgemail.MimeContent.Content, msgemail.Subject, ".eml", destination, folderid.DisplayName,"",it.Id.UniqueId);
                                }
                                else if (ittype1.ToLower().Contains("ipm.appointment"))
                                {

                                    Exportindividualappointment(ref service, it, ref itemProp1, destination, folderid.DisplayName);
                                }
                                else if (ittype1.ToLower().Contains("ipm.contact"))
                                {
                                   
                                    Exportindividualcontact(ref service, it, ref itemProp1, destination, folderid.DisplayName);
                                }
                                else if (ittype1.ToLower().Contains("ipm.task"))
                                {

                                    Exportindividualtask(ref service, it, ref itemProp1, destination, folderid.DisplayName);
                                }
                                else
                                {
                                    try
                                    {
                                        EmailMessage msgemail = (EmailMessage)it;
                                        writemailbytearray(it.MimeContent.Content, it.Subject, ".eml", destination, folderid.DisplayName,"",it.Id.UniqueId);
                                    }
                                    catch (Exception exx) { Write_trace("unknown item"); }
                                }
                            }
                            catch (Exception ex)
                            {
                                System.Console.WriteLine("Exception while getting a message: {0}", ex.Message);
                            }

                        }
                    }
                    items12.Offset += foundTask.Items.Count;
                    j = items12.Offset;
                }
                while (foundTask.MoreAvailable);

                FindFoldersResults findResults1 = task.FindFolders(new FolderView(Int32.MaxValue));
                foreach (Folder fol in findResults1.Folders)
                {

                    // Subfolders of a top-level folder are named "<folder>//<sub>", which becomes
                    // "<folder>/<sub>" in the archive.
                    string folderpath = task.DisplayName + "//" + fol.DisplayName;
                    write_todestination(destination, folderpath, fol.FolderClass);
                    recursiveExporttaskITEM(ref service, fol, destination, folderpath);
                }
            }
            catch (Exception errorcatch) { Write_trace("Error " + errorcatch.ToString()); }
        }

        /// <summary>
        /// Exports a top-level IPF.Contact folder with the same paging and class dispatch,
        /// requesting only MIME content, class and subject. Without a try of its own, an error in
        /// binding or paging leaves this method, and backupEWSmails logs it.
        /// </summary>
        private static void ExportMIMEContact(ref ExchangeService service, string destination, ref Folder folderid)
        {
            Folder folderitem = Folder.Bind(service, folderid.Id);
            string folderdisplay = folderitem.DisplayName;
            ItemView items12 = new ItemView(100);

            FindItemsResults<Item> foundTask = null;
            int j = 0;
            do
            {
                foundTask = folderid.FindItems(items12);

                // The minimal property set is enough because contacts are written from their MIME
                // content; appointments and tasks bind again inside their own export methods.
                PropertySet itemProp1 = new PropertySet(ItemSchema.MimeContent, ItemSchema.ItemClass, ItemSchema.Subject);
                ServiceResponseCollection<GetItemResponse> response1 = null;
                try
                {
                    // The empty catch leaves response1 null, which sends the page to
                    // Exportonbatchfailure without a log line.
                    response1 = service.BindToItems(foundTask.Select(item => item.Id), itemProp1);
                }
                catch (Exception)
                {
                    

                }
                if (response1 == null)
                {
                    Exportonbatchfailure(ref service, ref folderid, j, destination, folderdisplay);
                }
                else
                {

                    foreach (GetItemResponse resp in response1)
                    {
                        try
                        {
                            Item it = resp.Item;
                            string ittype1 = it.ItemClass;
                            if (ittype1.ToLower().Contains("ipm.note"))
                            {

                                EmailMessage msgemail = (EmailMessage)it;
                                writemailbytearray(msgemail.MimeContent.Content, msgemail.Subject, ".eml", destination, folderid.DisplayName,"",it.Id.UniqueId);
                            }
                            else if (ittype1.ToLower().Contains("ipm.appointment"))
                            {
                                Exportindividualappointment(ref service, it, ref itemProp1, destination, folderid.DisplayName);
                            }
                            else if (ittype1.ToLower().Contains("ipm.contact"))
                            {
                                
                                Exportindividualcontact(ref service, it, ref itemProp1, destination, folderid.DisplayName);
                            }
                            else if (ittype1.ToLower().Contains("ipm.task"))
                            {
                                Exportindividualtask(ref service, it, ref itemProp1, destination, folderid.DisplayName);
                            }
                            else
                            {

                                try
                                {
                                    EmailMessage msgemail = (EmailMessage)it;
                                    writemailbytearray(msgemail.MimeContent.Content, msgemail.Subject, ".eml", destination, folderid.DisplayName,"",it.Id.UniqueId);
                                }
                                catch (Exception exx) { }
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Console.WriteLine("Exception while getting a message: {0}", ex.Message);
                        }
                    }
                }

                items12.Offset += foundTask.Items.Count;
                j = items12.Offset;
            }
            while (foundTask.MoreAvailable);

            FindFoldersResults findResultsfold = folderitem.FindFolders(new FolderView(Int32.MaxValue));
            foreach (Folder fol in findResultsfold.Folders)
            {
                // A single "/" separator here; subfolders below are joined with "//" by
                // recursiveExportMIMEContact.
                string folderpath = folderitem.DisplayName + "/" + fol.DisplayName;
                write_todestination(destination, folderpath, fol.FolderClass);
                Write_trace("Entered backup mails for folder" + fol.DisplayName);
                recursiveExportMIMEContact(ref service, fol, destination, folderpath);
            }

        }

        /// <summary>
        /// Writes a contact's MIME content, which EWS serves as a vCard, as a .vcf entry. It
        /// expects item to be a Contact that already holds MimeContent from the caller's bind;
        /// otherwise the cast or the property access throws, and the error is logged.
        /// </summary>
        public static void Exportindividualcontact(ref ExchangeService service, Item item, ref PropertySet props, string destination, string displayname)
        {
            try
            {
                Contact contactitem = (Contact)item;
                writemailbytearray(contactitem.MimeContent.Content, item.Subject, ".vcf", destination, displayname,"",item.Id.UniqueId);
            }
            catch (Exception ex) { Write_trace("Error " + ex.ToString()); }

        }

        /// <summary>
        /// Exports an appointment as an .ics entry plus an attendee side entry. It binds twice:
        /// first with first-class properties to read both attendee lists, then with MimeContent,
        /// which that base set does not include. The props reference passed in is replaced, so the
        /// caller's PropertySet variable changes too.
        /// </summary>
        public static void Exportindividualappointment(ref ExchangeService service, Item item, ref PropertySet props, string destination, string displayname)
        {
            try
            {
                props = new PropertySet(BasePropertySet.FirstClassProperties);
                Appointment appt = Appointment.Bind(service, item.Id, props);
                int atteendeecount = appt.RequiredAttendees.Count;
                string reqattendee = "";
                string optionalattendee = "";
                string attendeesend = "";
                for (int i = 0; i < atteendeecount; i++)
                {
                    Attendee str = appt.RequiredAttendees[i];

                    string email = str.Address;
                    // Each address is prefixed with ';', so two required attendees give "Required
                    // =;a@x;b@y". uploaditemappointment removes the 10-character "Required ="
                    // prefix and splits on ';', skipping the empty first piece.
                    reqattendee = reqattendee + ";" + email;
                }
                attendeesend = "Required =" + reqattendee + Environment.NewLine;
                atteendeecount = appt.OptionalAttendees.Count;
                for (int i = 0; i < atteendeecount; i++)
                {
                    Attendee str = appt.OptionalAttendees[i];

                    string email = str.Address;
                    optionalattendee = optionalattendee + ";" + email;
                }
                // The text always holds both labels, so it is longer than 3 characters, and
                // writemailbytearray always adds the .attendee entry for appointments, even one
                // without attendees.
                attendeesend = attendeesend + "Optional =" + optionalattendee + Environment.NewLine;
                props = new PropertySet(ItemSchema.MimeContent, ItemSchema.Id);
                appt = Appointment.Bind(service, item.Id, props);
                writemailbytearray(appt.MimeContent.Content, item.Subject, ".ics", destination, displayname, attendeesend,item.Id.UniqueId);
            }
            catch (Exception ex)
            {
                Write_trace("Error " + ex.ToString());
            }

        }
        /// <summary>
        /// UTF-8 encodes the text and returns it as base64. The result contains no '&lt;' or
        /// '&amp;', so a task body can sit inside the task property document without breaking it. A
        /// null input throws inside the try, and "" is returned.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            string base64String = "";

            try
            {
                var bytes = System.Text.Encoding.UTF8.GetBytes(plainText);
                base64String = System.Convert.ToBase64String(bytes);

            }
            catch (Exception ex)
            {
            }

            return base64String;

        }
        /// <summary>
        /// Exports a task as its MIME content (.task) plus a side document (.taskprop) holding
        /// properties for create_task to read back. The document is one &lt;root&gt; with a flat
        /// child element per property, built by string concatenation. Each property has its own try
        /// that still closes its tag, so one unreadable property does not stop the others.
        /// </summary>
        public static void Exportindividualtask(ref ExchangeService service, Item item, ref PropertySet props, string destination, string displayname)
        {
            
             // The first bind uses first-class properties for the fields read below; MIME content
             // is fetched by a second bind at the end.
             props = new PropertySet(BasePropertySet.FirstClassProperties);
            try
            {
                
                Task task = Task.Bind(service, item.Id, props);
                string tasktxt = "";
              
                tasktxt = "<root><startdate>";
                // A null StartDate still writes an empty <startdate></startdate>; create_task
                // ignores values shorter than two characters.
                try { if (task.StartDate != null) { DateTime t1 = Convert.ToDateTime(task.StartDate); tasktxt += t1.ToString(); } tasktxt += "</startdate>"; } catch (Exception) { tasktxt += "</startdate>"; }
                // A null DueDate writes no duedate element at all.
                try { if (task.DueDate != null) { tasktxt += "<duedate>"; DateTime t2 = Convert.ToDateTime(task.DueDate); tasktxt += t2.ToString() + "</duedate>"; } } catch (Exception) { tasktxt += "</duedate>"; }

                // Only the subject is escaped for XML; other values are written as their ToString
                // output.
                string tasksubject = SecurityElement.Escape(task.Subject); tasktxt += "<subject>" + tasksubject + "</subject>";
                // The body is base64-encoded so HTML markup in it cannot break the document;
                // create_task decodes it with Base64Decode.
                try { tasktxt += "<txtbody>"; string t12 = task.Body.ToString();
                string item64 = Base64Encode(t12); ;
tasktxt += item64 + "</txtbody>"; } catch (Exception) { tasktxt += "</txtbody>"; }


                try { tasktxt += "<totalwork>"; int? t4 = task.TotalWork; string t11 = t4.ToString(); tasktxt += t11 + "</totalwork>"; } catch (Exception) { tasktxt += "</totalwork>"; }
                try
                {
                    // Companies are joined with a leading ';', so two companies give ";A;B";
                    // create_task splits on ';' and skips empty pieces.
                    tasktxt += "<Listcomp>"; string comap = "";
                    StringList listcomp = task.Companies;
                    if (listcomp.Count > 0)
                    {
                        for (int l = 0; l < listcomp.Count; l++)
                        {
                            comap = comap + ";" + listcomp[l];
                        }

                    }
                    tasktxt += comap + "</Listcomp>";
                }
                catch (Exception) { tasktxt += "</Listcomp>"; }

                try { tasktxt += "<CompleteDate>"; DateTime? t9 = task.CompleteDate; string tcct9 = t9.ToString(); tasktxt += tcct9 + "</CompleteDate>"; } catch (Exception) { tasktxt += "</CompleteDate>"; }
                try { tasktxt += "<percentcomplete>"; string tc11 = task.PercentComplete.ToString(); tasktxt += tc11 + "</percentcomplete>"; } catch (Exception) { tasktxt += "</percentcomplete>"; }
                try { tasktxt += "<owner>"; string tc12 = task.Owner; tasktxt += tc12 + "</owner>"; } catch (Exception) { tasktxt += "</owner>"; }
                try { tasktxt += "<teamtask>"; string tc13 = task.IsTeamTask.ToString(); tasktxt += tc13 + "</teamtask>"; } catch (Exception) { tasktxt += "</teamtask>"; }
                try { tasktxt += "<LastModifiedName>"; string tc14 = task.LastModifiedName; tasktxt += tc14 + "</LastModifiedName>"; } catch (Exception) { tasktxt += "</LastModifiedName>"; }
                try { tasktxt += "<Billing>"; string tc15 = task.BillingInformation; tasktxt += tc15 + "</Billing>"; } catch (Exception) { tasktxt += "</Billing>"; }
                try { tasktxt += "<Status>"; string tc16 = task.Status.ToString(); tasktxt += tc16 + "</Status>"; } catch (Exception) { tasktxt += "</Status>"; }
                try { tasktxt += "<Mileage>"; string tc17 = task.Mileage; tasktxt += tc17 + "</Mileage>"; } catch (Exception) { }
                try { tasktxt += "<ReminderDueBy>"; DateTime t18 = task.ReminderDueBy; string tc18 = t18.ToString(); tasktxt += tc18 + "</ReminderDueBy>"; } catch (Exception) { tasktxt += "</ReminderDueBy>"; }
                try { tasktxt += "<ReminderDueBy_minutes>"; string tc20 = task.ReminderMinutesBeforeStart.ToString(); tasktxt += tc20 + "</ReminderDueBy_minutes>"; } catch (Exception) { tasktxt += "</ReminderDueBy_minutes>"; }
                try { tasktxt += "<IsReminderSet>"; string tc21 = task.IsReminderSet.ToString(); tasktxt += tc21 + "</IsReminderSet>"; } catch (Exception) { tasktxt += "</IsReminderSet>"; }
                try { tasktxt += "<actualwork>"; int? tc19 = task.ActualWork; string tc22 = tc19.ToString(); tasktxt += tc22 + "</actualwork>"; } catch (Exception) { tasktxt += "</actualwork>"; }
                try { tasktxt += "<DisplayCc>"; string tc23 = task.DisplayCc; tasktxt += tc23 + "</DisplayCc>"; } catch (Exception) { tasktxt += "</DisplayCc>"; }

                try { tasktxt += "<DisplayTo>"; string tc24 = task.DisplayTo; tasktxt += tc24 + "</DisplayTo>"; } catch (Exception) { tasktxt += "</DisplayCc>"; }



                // These recurrence elements are written only for recurring tasks; create_task has
                // no branch for them, so they are kept in the archive but not applied on restore.
                Recurrence taskrec = task.Recurrence;
                if (taskrec != null)
                {

                    Sensitivity recstiv = task.Sensitivity;

                    try { tasktxt += "<recurrence.StartDate>"; DateTime rstarter = taskrec.StartDate; string recstar = rstarter.ToString(); tasktxt += recstar + "</recurrence.StartDate>"; } catch (Exception) { tasktxt += "</recurrence.StartDate>"; }
                    try { tasktxt += "<recurrence.EndDate>"; DateTime? recend = taskrec.EndDate; string recendtxt = recend.ToString(); tasktxt += recendtxt + "</recurrence.EndDate>"; } catch (Exception) { tasktxt += "</recurrence.EndDate>"; }
                    try { tasktxt += "<recurrence.NumberOfOccurrences>"; int? recnum = taskrec.NumberOfOccurrences; string recnumstring = recnum.ToString(); tasktxt += recnumstring + "</recurrence.NumberOfOccurrences>"; } catch (Exception) { tasktxt += "</recurrence.NumberOfOccurrences>"; }
                    try { tasktxt += "<sensisitivity>"; Sensitivity sensitivity = task.Sensitivity; tasktxt += sensitivity.ToString() + "</sensisitivity>"; } catch (Exception) { }
                }

                try { tasktxt += "<LastModifiedtime>"; string tct1 = task.LastModifiedName.ToString(); tasktxt += tct1 + "</LastModifiedtime>"; } catch (Exception) { tasktxt += "</LastModifiedtime>"; }
                try { tasktxt += "<LastModifiedName>"; string tct2 = task.LastModifiedName.ToString(); tasktxt += tct2 + "</LastModifiedName>"; } catch (Exception) { tasktxt += "</LastModifiedName>"; }

                // This is the second totalwork element in the document. create_task handles the
                // children in order, so the later value is the one left on the task.
                try { tasktxt += "<totalwork>"; int? tct3 = task.TotalWork; string tct4 = tct3.ToString(); tasktxt += tct4 + "</totalwork>"; ; } catch (Exception) { tasktxt += "</totalwork>"; }
                try { tasktxt += "<importance>"; string tc5 = task.Importance.ToString(); tasktxt += tc5 + "</importance>"; } catch (Exception) { tasktxt += "</importance>"; }

                tasktxt += "</root>";

                // Second bind for MimeContent alone. The document goes to writemailbytearray as
                // its extra string, where the ".task" format writes it as a .taskprop entry.
                props = new PropertySet(ItemSchema.MimeContent);
                Task appt = Task.Bind(service, item.Id, props);
                writemailbytearray(appt.MimeContent.Content, item.Subject, ".task", destination, displayname, tasktxt,item.Id.UniqueId);
            }
            catch (Exception exc)
            {
                Write_trace("Error " + exc.ToString());
            }
          
        }
        /// <summary>
        /// Same behavior as Exportindividualcontact: writes the bound contact's MIME content as a
        /// .vcf entry and logs failures.
        /// </summary>
        public static void Exportindividualcontact1(ref ExchangeService service, Item item, ref PropertySet props, string destination, string displayname)
        {
            try
            {
                Contact contactitem = (Contact)item;
                writemailbytearray(contactitem.MimeContent.Content, item.Subject, ".vcf", destination, displayname,"",item.Id.UniqueId);
            }
            catch (Exception ex) { Write_trace("Error " + ex.ToString()); }
        }
        /// <summary>
        /// Fallback when batch binding a page fails. It rereads the 100 items at offset from the
        /// start of the folder and binds each one alone with the properties its class needs, so a
        /// single bad item loses only itself. For example, a failed batch for the fourth page
        /// passes offset 300 and redoes items 300 to 399. Failures here are swallowed without a log
        /// line, apart from single-message errors.
        /// </summary>
        public static void Exportonbatchfailure(ref ExchangeService service, ref Folder folder, int offset, string destination_folder, string folderpath)
        {
            try
            {
                Write_trace("Enter of Exportonbatchfailure:: ");
                ItemView view = new ItemView(100, offset, OffsetBasePoint.Beginning);
                PropertySet itemProps1 = null;

                FindItemsResults<Item> results = folder.FindItems(view);



                foreach (Item item in results)
                {
                    try
                    {
                        string ittype = item.ItemClass;
                        if (ittype.ToLower().Contains("ipm.note"))
                        {
                            try
                            {
                                itemProps1 = new PropertySet(ItemSchema.MimeContent, ItemSchema.Subject, ItemSchema.ItemClass, ItemSchema.Id);

                                EmailMessage messge1 = EmailMessage.Bind(service, item.Id, itemProps1);
                                // Called without an item id, so mail written through this fallback
                                // gets no Guid_hash entry and is restored later as a new item.
                                writemailbytearray(messge1.MimeContent.Content, messge1.Subject, ".eml", destination_folder, folderpath);

                            }
                            catch (Exception ext) { Write_trace("Single item failure " + ext.ToString()); }
                        }
                        else if (ittype.ToLower().Contains("ipm.appointment"))
                        {
                            Exportindividualappointment(ref service, item, ref itemProps1, destination_folder, folderpath);
                        }
                        else if (ittype.ToLower().Contains("ipm.contact"))
                        {
                            itemProps1 = new PropertySet(ItemSchema.MimeContent, ItemSchema.Subject, ItemSchema.ItemClass);

                            Contact messge1 = Contact.Bind(service, item.Id, itemProps1);
                            Exportindividualcontact(ref service, item, ref itemProps1, destination_folder, folderpath);
                        }
                        else if (ittype.ToLower().Contains("ipm.task"))
                        {
                            Exportindividualtask(ref service, item, ref itemProps1, destination_folder, folderpath);
                        }
                        else
                        {
                            try
                            {
                                itemProps1 = new PropertySet(ItemSchema.MimeContent, ItemSchema.Subject, ItemSchema.ItemClass);

                                EmailMessage msgemail = EmailMessage.Bind(service, item.Id, itemProps1);
                                // Other classes are bound as EmailMessage and written with their
                                // id; a bind that fails because the item is not a message is
                                // silently skipped.
                                writemailbytearray(msgemail.MimeContent.Content, msgemail.Subject, ".eml", destination_folder, folderpath,"",item.Id.UniqueId);
                            }
                            catch (Exception exx) { }
                        }

                    }
                    catch (Exception exc)
                    {
                    }
                }
            }
            catch (Exception exc) { }


        }
        public static void enumerate_getresponse(ref ExchangeService service, ServiceResponseCollection<GetItemResponse> response)
        {

        }

        /// <summary>
        /// Exports a top-level folder of any class not handled separately (mail and everything
        /// else) with the common paging and class dispatch. Each direct subfolder gets a marker and
        /// goes to recursiveExportMAIL, which writes no markers for the levels below it.
        /// </summary>
        public static void ExportMAIL(ref ExchangeService service, ref Folder folder, string destination_folder)
        {

            try
            {
                string type = folder.FolderClass;
                Console.WriteLine("\nName: " + folder.DisplayName + "\n  Id: " + folder.Id);

                string displayname = folder.DisplayName;
                ItemView items = new ItemView(100);
                FindItemsResults<Item> findResults = null;
                int j = 0;
                do
                {
                    findResults = folder.FindItems(items);

                    // Id is in the set so later bind calls inside the individual exporters and the
                    // Guid_hash entries can use the item id.
                    PropertySet itemProps = new PropertySet(ItemSchema.MimeContent, ItemSchema.Id, ItemSchema.Subject, ItemSchema.ItemClass);

                    ServiceResponseCollection<GetItemResponse> response = null;
                    try
                    {
                         response = service.BindToItems(findResults.Select(item => item.Id), itemProps);
                    }
                    catch (Exception ex)
                    {
                        Write_trace("failure of batch update:: " + ex.ToString());
                    }
                    if (response == null)
                    {
                        // The folder's display name is the archive path prefix for the fallback as
                        // well, so entries land in the same place whichever way they were read.
                        Exportonbatchfailure(ref service, ref folder, j, destination_folder, folder.DisplayName);
                    }
                    else {
                        foreach (GetItemResponse resp in response)
                        {
                            try
                            {
                                Item it = resp.Item;
                                string ittype = it.ItemClass;
                                if (ittype.ToLower().Contains("ipm.note"))
                                {

                                    EmailMessage msgemail = (EmailMessage)it;
                                    writemailbytearray(msgemail.MimeContent.Content, msgemail.Subject, ".eml", destination_folder, folder.DisplayName,"",it.Id.UniqueId);
                                }
                                else if (ittype.ToLower().Contains("ipm.appointment"))
                                {

                                    Exportindividualappointment(ref service, it, ref itemProps, destination_folder, folder.DisplayName);
                                }
                                else if (ittype.ToLower().Contains("ipm.contact"))
                                {
                                   
                                    Exportindividualcontact(ref service, it, ref itemProps, destination_folder, folder.DisplayName);
                                }
                                else if (ittype.ToLower().Contains("ipm.task"))
                                {

                                    Exportindividualtask(ref service, it, ref itemProps, destination_folder, folder.DisplayName);
                                }
                                else
                                {
                                    try
                                    {
                                        EmailMessage msgemail = (EmailMessage)it;
                                        writemailbytearray(it.MimeContent.Content, it.Subject, ".eml", destination_folder, folder.DisplayName,"",it.Id.UniqueId);
                                    }
                                    catch (Exception exx) { Write_trace("unknown item"); }
                                }
                            }
                            catch (Exception ex)
                            {
                                System.Console.WriteLine("Exception while getting a message: {0}", ex.Message);
                            }
                        }
                    }
                    items.Offset += findResults.Items.Count;
                    j = items.Offset;
                }
                while (findResults.MoreAvailable);


                FindFoldersResults findResults1 = folder.FindFolders(new FolderView(Int32.MaxValue));
                foreach (Folder fol in findResults1.Folders)
                {
                    string type1 = "";
                    type1 = fol.FolderClass;
                    string destination_folder1 = destination_folder;
                    // A single "/" separator: a child of Inbox becomes "Inbox/Projects", the
                    // prefix for all its entries and for those of its own children.
                    string folderpath = folder.DisplayName + "/" + fol.DisplayName;
                    write_todestination(destination_folder, folderpath, type1);
                    recursiveExportMAIL(ref service, fol, destination_folder1, folderpath);
                }
            }
            catch (Exception exc) { Write_trace("Error " + exc.ToString()); }
        }

        /// <summary>
        /// Exports a top-level IPF.Appointment folder with the common paging and class dispatch. It
        /// requests the attendee lists in the batch, though Exportindividualappointment binds each
        /// appointment again itself. Without a try of its own, errors leave the method and are
        /// logged by backupEWSmails.
        /// </summary>
        private static void ExportMIMEAppointment(ref ExchangeService service, string destination, ref Folder folderid)
        {
            Folder folderitem = Folder.Bind(service, folderid.Id);
            int j = 0;
            ItemView items12 = new ItemView(100);

            FindItemsResults<Item> foundTask = null;

            do
            {
                foundTask = folderid.FindItems(items12);

                PropertySet itemProp1 = new PropertySet(ItemSchema.MimeContent, ItemSchema.ItemClass, ItemSchema.Subject, AppointmentSchema.RequiredAttendees, AppointmentSchema.OptionalAttendees);
                ServiceResponseCollection<GetItemResponse> response1 = null;
                try
                {
                    response1 = service.BindToItems(foundTask.Select(item => item.Id), itemProp1);
                }
                catch (Exception)
                {
                    Write_trace("batch update failed");

                }
                if (response1 == null)
                {
                    // Uses the folder's display name as the prefix, like the batch path below.
                    Exportonbatchfailure(ref service, ref folderid, j, destination, folderitem.DisplayName);
                }
                else
                {
                    foreach (GetItemResponse resp in response1)
                    {
                        try
                        {
                            Item it = resp.Item;
                            string ittype1 = it.ItemClass;
                            if (ittype1.ToLower().Contains("ipm.note"))
                            {

                                EmailMessage msgemail = (EmailMessage)it;
                                writemailbytearray(msgemail.MimeContent.Content, msgemail.Subject, ".eml", destination, folderitem.DisplayName,"",it.Id.UniqueId);
                            }
                            else if (ittype1.ToLower().Contains("ipm.appointment"))
                            {

                                Exportindividualappointment(ref service, it, ref itemProp1, destination, folderitem.DisplayName);
                            }
                            else if (ittype1.ToLower().Contains("ipm.contact"))
                            {
                                Exportindividualcontact(ref service, it, ref itemProp1, destination, folderitem.DisplayName);
                            }
                            else if (ittype1.ToLower().Contains("ipm.task"))
                            {

                                Exportindividualtask(ref service, it, ref itemProp1, destination, folderitem.DisplayName);
                            }
                            else
                            {
                                try
                                {
                                    EmailMessage msgemail = (EmailMessage)it;
                                    writemailbytearray(it.MimeContent.Content, it.Subject, ".eml", destination, folderitem.DisplayName,"",it.Id.UniqueId);
                                }
                                catch (Exception exx) { Write_trace("unknown item"); }
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Console.WriteLine("Exception while getting a message: {0}", ex.Message);
                        }
                    }
                }

                items12.Offset += foundTask.Items.Count;

                j = items12.Offset;
            }
            while (foundTask.MoreAvailable);

            FindFoldersResults findResultsfold = folderitem.FindFolders(new FolderView(Int32.MaxValue));
            foreach (Folder fol in findResultsfold.Folders)
            {
                // destination1 is passed on as the destination, but writemailbytearray and
                // write_todestination write to destination_temp, so it does not change where
                // entries go; folderpath alone sets the entry names.
                string destination1 = destination + "//" + fol.DisplayName;
                string folderpath = folderitem.DisplayName + "//" + fol.DisplayName;
                write_todestination(destination, folderpath, fol.FolderClass.ToString());
                Write_trace("Entered backup mails for folder" + fol.DisplayName);
                RecursiveMIMEAppointment(ref service, fol, destination1, folderpath);
            }



        }
        /// <summary>
        /// Appends a timestamped line to a fixed trace file in a "bin" folder under the assembly
        /// directory. The timestamp has minute resolution, and any failure, such as a missing
        /// folder, is swallowed.
        /// </summary>
        public static void writetrace(string tracecontent)
        {
            try
            {
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);


                StreamWriter streamWriter = new StreamWriter(path + "\\bin\\vmwarebkptrace.txt", true);
                if (streamWriter != null)
                {
                    DateTime dt = DateTime.Now;
                    string datetime = dt.ToString("MM/dd/yyyy H:mm");

                    streamWriter.WriteLine(datetime + " :: " + tracecontent);
                    streamWriter.Close();
                }

            }
            catch (Exception Ex) { }
        }
        /// <summary>
        /// The logger used throughout the class. It appends a timestamped line to a trace file in
        /// an IBCOMMON folder under filepath_trace, creating the folder if needed, and swallows
        /// every failure so logging can never stop a backup.
        /// </summary>
        public static void Write_trace(string content)
        {
            try
            {


                try
                {
                    string path = "";
                    // The first call with an unset base path stores the assembly directory in
                    // filepath_trace, so later calls and other users of that field see it too.
                    if (filepath_trace.Length <= 1)
                    {
                        filepath_trace = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    }
                    else
                    {
                        path = filepath_trace;
                    }

                    path = filepath_trace;
                    Directory.CreateDirectory(path + "\\IBCOMMON");
                    StreamWriter streamWriter = new StreamWriter(path + "\\IBCOMMON\\IDoffice365trace.txt", true);


                    if (streamWriter != null)
                    {
                        DateTime dt = DateTime.Now;
                        string datetime = dt.ToString("MM/dd/yyyy H:mm");

                        streamWriter.WriteLine(datetime + " :: " + content);
                        streamWriter.Close();
                    }
                }
                catch (Exception) { }
            }
            catch (Exception exc) {
                Write_trace("Error " + exc.ToString());
            }
        }
        /// <summary>
        /// Opens, or prepares to create, the archive at destination: parallel deflate is off
        /// (threshold -1), the output is not split into segments (0), and Zip64 is used only when
        /// sizes require it. The caller owns the returned ZipFile and must Save and dispose it.
        /// </summary>
        public static void initialisezip(ref ZipFile file, string destination)
        {
            try
            {
                file = new ZipFile(destination);
                file.ParallelDeflateThreshold = -1;
                file.MaxOutputSegmentSize = 0;
                file.UseZip64WhenSaving = Zip64Option.AsNecessary;
            }
            catch (Exception ex) {
                Write_trace("Error " + ex.ToString());
            }
        }
        /// <summary>
        /// Same entry layout as writemailbytearray, but writes to the destination argument instead
        /// of destination_temp and rolls over at 500 MiB. The rolled name keeps the whole old path
        /// and adds "_&lt;countzip&gt;.ofl", so "box.zip" becomes "box.zip_1.ofl".
        /// </summary>
        public static void writemailbytearray_original(byte[] content, string subjectname, string mailformat, string destination, string folderpath,string AttendeeeString="",string itemid="")
        {
            string guid = "";
            string guid_primitive = "";
            try
            {
                // Entry suffix: the total milliseconds since DateTime.MinValue, including any
                // fractional part, followed by zipcount.
                guid_primitive = (DateTime.Now - DateTime.MinValue).TotalMilliseconds.ToString();
                guid = guid_primitive+zipcount.ToString();
            }
            catch (Exception ex1) { }
    
           
                try
                {
                zipcount++;
                    folderpath = folderpath.Replace('\\', '/');
                    folderpath = folderpath.Replace("//", "/");
                    if (File.Exists(destination))
                    {
                        long filelength = new System.IO.FileInfo(destination).Length;
                        if (filelength >= 1048576 * 500)
                        {
                            int occurance = 0;
                            occurance = destination.LastIndexOf('.');
                            if (occurance > 0)
                            {
                                string start = destination.Substring(0, occurance);
                                destination = destination  +"_"+ countzip.ToString() + ".ofl";
                                countzip++;
                            }

                        }
                    }
                    using (ZipFile file = new ZipFile(destination))
                    {

                    file.ParallelDeflateThreshold = -1;
                    file.UseZip64WhenSaving = Zip64Option.AsNecessary;
                   

                    if (AttendeeeString.Length > 3)
                    {
                        try
                        {
                             if(mailformat==".task")
                            {
                                try
                                {
                                    file.AddEntry(folderpath + "/" + subjectname + "-" + guid.ToString() + ".taskprop", AttendeeeString);
                                }
                                catch (Exception exc)
                                {
                                    file.AddEntry(folderpath + "/" + subjectname + "-" + guid.ToString() + "-Extra Item.taskprop", AttendeeeString);
                                    Write_trace("Error in updating Zip with extra item" + exc.ToString() + " Path" + folderpath + "/" + subjectname + "-" + guid.ToString() + "-taskprop.attendee");

                                }
                            }
                            else
                            {
                                try
                                {
                                    file.AddEntry(folderpath + "/" + subjectname + "-" + guid.ToString() + ".attendee", AttendeeeString);
                                }
                                catch (Exception exc)
                                {
                                    file.AddEntry(folderpath + "/" + subjectname + "-" + guid.ToString() + "-Extra Item.attendee", AttendeeeString);
                                    Write_trace("Error in updating Zip with extra item" + exc.ToString() + " Path" + folderpath + "/" + subjectname + "-" + guid.ToString() + "-Extra Item.attendee");

                                }
                            }
                        }
                        catch (Exception) {
                        }
                    }
                    try
                    {
                        file.AddEntry(folderpath + "/" + subjectname + "-" + guid.ToString() + mailformat, content);
                       if(itemid.Length>10)
                        {
                            try
                            {
                                Guid_hash.Add(folderpath + "/" + subjectname + "-" + guid.ToString() + mailformat, itemid);
                            }
                            catch (Exception) {
                                
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        try
                        {
                            file.AddEntry(folderpath + "/" + subjectname + "-" + guid.ToString() + "-Extra Item" + mailformat, content);
                            Write_trace("Error in updating Zip with extra item" + exc.ToString() + " Path" + folderpath + "/" + subjectname + "-" + guid.ToString() + "-Extra Item" + mailformat);

                        }
                        catch (Exception ew) { }
                    }
                    // The archive is opened and saved once per item, so each item is on disk when
                    // this call returns.
                    file.Save();
                    zipcount = 0;
                    }
                }
                catch (Exception exc) {
                    Write_trace("Error in updating Zip" + exc.ToString() + " Path" + folderpath + "/" + subjectname + "-" + guid.ToString() + mailformat);
                }

        }
        /// <summary>
        /// Adds one exported item to the current archive under "&lt;folder
        /// path&gt;/&lt;subject&gt;-&lt;stamp&gt;&lt;extension&gt;", optionally with a side entry
        /// holding attendee or task property text. It opens the archive at destination_temp,
        /// starting a new .ofl file once the current one reaches 1000 MiB, adds the entries, saves,
        /// and records entry name to item id in Guid_hash. The destination parameter is not used;
        /// all failures are logged, and the item is lost.
        /// </summary>
        public static void writemailbytearray(byte[] content, string subjectname, string mailformat, string destination, string folderpath,string AttendeeeString="",string itemid="")
        {
            string guid = "";
            string guid_primitive = "";
            try
            {
                // The stamp is the current time in milliseconds since DateTime.MinValue as text,
                // followed by zipcount, which is normally 0. Two items with the same subject in
                // the same folder and millisecond get the same name, which is the case the "-Extra
                // Item" retries below cover.
                guid_primitive = (DateTime.Now - DateTime.MinValue).TotalMilliseconds.ToString();
                guid = guid_primitive + zipcount.ToString();
            }
            catch (Exception ex1) { }

            
            try
            {
                zipcount++;
                // Normalises separators: "Inbox\\Sub" and "Inbox//Sub" both become "Inbox/Sub",
                // the zip path convention.
                folderpath = folderpath.Replace('\\', '/');
                folderpath = folderpath.Replace("//", "/");
                if (File.Exists(destination_temp))
                {
                    long filelength = new System.IO.FileInfo(destination_temp).Length;
                    // 1048576 * 1000 bytes is 1000 MiB; the size is checked before adding, so a
                    // file can end up a little larger than that.
                    if (filelength >= 1048576 * 1000)
                    {
                        int occurance = 0;
                        occurance = destination_temp.LastIndexOf('.');
                        if (occurance > 0)
                        {
                            
                            // First rollover: the whole current name plus "_1.ofl", so
                            // "C:\bk\box.zip" becomes "C:\bk\box.zip_1.ofl", and countzip becomes
                            // 2.
                            if(countzip==1)
                            {
                                string start = destination_temp.Substring(0, occurance);
                                destination_temp = destination_temp + "_" + countzip.ToString() + ".ofl";
                                countzip++;
                            }
                            else
                            {
                                // Later rollovers drop the extension and the last "_n" part, then
                                // add the new number: "C:\bk\box.zip_1.ofl" gives start
                                // "C:\bk\box.zip_1", then "C:\bk\box.zip", and the new name
                                // "C:\bk\box.zip_2.ofl". With no '_' after position 1, the name is
                                // kept, and writing continues into the same file.
                                string start = destination_temp.Substring(0, occurance);
                                int ifa = start.LastIndexOf('_');
                                if(ifa>1)
                                {
                                    string start2 = start.Substring(0, ifa);
                                    destination_temp = start2 + "_" + countzip.ToString() + ".ofl";
                                    countzip++;

                                }
                            }
                        }

                    }
                }
                // ZipFile reads an existing archive at this path or starts an empty one that Save
                // creates; disposing at the end of the using releases the file.
                using (ZipFile file = new ZipFile(destination_temp))
                {

                file.ParallelDeflateThreshold = -1;
                file.UseZip64WhenSaving = Zip64Option.AsNecessary;
                

                // Side text shorter than 4 characters is treated as absent. Tasks get a
                // ".taskprop" entry; everything else gets ".attendee". Both share the base name of
                // the item entry, so the pair can be matched up on restore.
                if (AttendeeeString.Length > 3)
                {
                    try
                    {
                        if(mailformat==".task")
                        {
                            try
                            {
                                file.AddEntry(folderpath + "/" + subjectname + "-" + guid.ToString() + ".taskprop", AttendeeeString);
                            }
                            catch (Exception exc)
                            {
                                // AddEntry throws when the name already exists in the archive; the
                                // retry inserts "-Extra Item" before the extension.
                                file.AddEntry(folderpath + "/" + subjectname + "-" + guid.ToString() + "-Extra Item.taskprop", AttendeeeString);
                                Write_trace("Error in updating Zip with extra item" + exc.ToString() + " Path" + folderpath + "/" + subjectname + "-" + guid.ToString() + "-taskprop.attendee");

                            }
                        }
                        else
                        {
                            try
                            {
                                file.AddEntry(folderpath + "/" + subjectname + "-" + guid.ToString() + ".attendee", AttendeeeString);
                            }
                            catch (Exception exc)
                            {
                                file.AddEntry(folderpath + "/" + subjectname + "-" + guid.ToString() + "-Extra Item.attendee", AttendeeeString);
                                Write_trace("Error in updating Zip with extra item" + exc.ToString() + " Path" + folderpath + "/" + subjectname + "-" + guid.ToString() + "-Extra Item.attendee");

                            }
                        }
                    }
                    catch (Exception) { }
                }
                try
                {
                    // The main entry, e.g. "Inbox/Hello-<stamp>0.eml". A '/' inside the subject
                    // becomes a further folder level in the zip path.
                    file.AddEntry(folderpath + "/" + subjectname + "-" + guid.ToString() + mailformat, content);
                    // Ids of 10 characters or fewer, including the "" default, are not recorded. A
                    // duplicate key from an earlier run in the same process is ignored, and the
                    // first mapping is kept.
                    if (itemid.Length > 10)
                    {
                        try
                        {
                            Guid_hash.Add(folderpath + "/" + subjectname + "-" + guid.ToString() + mailformat, itemid);
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
                catch (Exception exc)
                {
                    try
                    {
                        // The "-Extra Item" copy is not added to Guid_hash, so on restore it is
                        // created as a new item.
                        file.AddEntry(folderpath + "/" + subjectname + "-" + guid.ToString() + "-Extra Item" + mailformat, content);
                        Write_trace("Error in updating Zip with extra item" + exc.ToString() + " Path" + folderpath + "/" + subjectname + "-" + guid.ToString() + "-Extra Item" + mailformat);

                    }
                    catch (Exception ew) { }
                }
                file.Save();
                // Reset after each successful Save; zipcount ends up above 1 only when earlier
                // calls failed between the increment and this line.
                zipcount = 0;
                }
            }
            catch (Exception exc)
            {
                Write_trace("Error in updating Zip" + exc.ToString() + " Path" + folderpath + "/" + subjectname + "-" + guid.ToString() + mailformat);
            }


        }
        /// <summary>
        /// Marks a folder inside the current archive: adds a directory entry for the path and a
        /// fldcls.txt under it holding content, the folder class such as "IPF.Appointment".
        /// Getfolderid reads that text back as the class of the folder it creates. The destination
        /// parameter is not used: the archive is destination_temp. When the marker already exists,
        /// the add throws, nothing is saved, and the error is only logged.
        /// </summary>
        public static void write_todestination(string destination, string filepath, string content)
        {

            try
            {
                // "//" is reduced to "/" here; single backslashes are left as they are.
                filepath = filepath.Replace("//", "/");
                using (ZipFile zip = new ZipFile(destination_temp))
                {
                    zip.ParallelDeflateThreshold = -1;
                    zip.UseZip64WhenSaving = Zip64Option.AsNecessary;
                    zip.AddDirectoryByName(filepath);
                    zip.AddEntry(filepath + "/fldcls.txt", content);
                    zip.Save();


                }
            }
            catch (Exception exc)
            {
                Write_trace("Error in write_todestination1" + exc.ToString());
            }
           
        }
        /// <summary>
        /// Exports a calendar subfolder and every folder below it with the common paging and class
        /// dispatch, writing each subfolder's marker before recursing. parentfolderdisplay is both
        /// the entry prefix and the base for child paths, such as "Calendar//Holidays".
        /// </summary>
        private static void RecursiveMIMEAppointment(ref ExchangeService service, Folder Appointmentfol, string destination, string parentfolderdisplay)
        {

            ItemView items12 = new ItemView(100);

            FindItemsResults<Item> foundTask = null;
            int j = 0;
            do
            {
                foundTask = Appointmentfol.FindItems(items12);


                // Attendee lists are requested here, but Exportindividualappointment binds the
                // appointment again for both lists and MIME content.
                PropertySet itemProp1 = new PropertySet(ItemSchema.MimeContent, ItemSchema.ItemClass, ItemSchema.Subject, AppointmentSchema.RequiredAttendees, AppointmentSchema.OptionalAttendees);
                ServiceResponseCollection<GetItemResponse> response1 = null;
                try
                {
                    response1 = service.BindToItems(foundTask.Select(item => item.Id), itemProp1);
                }
                catch (Exception ex)
                {
                    Write_trace("failed batch response" + ex.ToString());
                }

                if (response1 == null)
                {
                    Write_trace("Enetred batchfailure update");
                    Exportonbatchfailure(ref service, ref Appointmentfol, j, destination, parentfolderdisplay);
                }
                else
                {

                    foreach (GetItemResponse resp in response1)
                    {
                        try
                        {
                            Item it = resp.Item;
                            string ittype1 = it.ItemClass;
                            if (ittype1.ToLower().Contains("ipm.note"))
                            {

                                EmailMessage msgemail = (EmailMessage)it;
                                writemailbytearray(msgemail.MimeContent.Content, msgemail.Subject, ".eml", destination, parentfolderdisplay,"",it.Id.UniqueId);
                            }
                            else if (ittype1.ToLower().Contains("ipm.appointment"))
                            {

                                Exportindividualappointment(ref service, it, ref itemProp1, destination, parentfolderdisplay);
                            }
                            else if (ittype1.ToLower().Contains("ipm.contact"))
                            {
                              
                                Exportindividualcontact(ref service, it, ref itemProp1, destination, parentfolderdisplay);
                            }
                            else if (ittype1.ToLower().Contains("ipm.task"))
                            {
                                Exportindividualtask(ref service, it, ref itemProp1, destination, parentfolderdisplay);
                            }
                            else
                            {
                                try
                                {
                                    EmailMessage msgemail = (EmailMessage)it;
                                    writemailbytearray(it.MimeContent.Content, it.Subject, ".eml", destination, parentfolderdisplay,"",it.Id.UniqueId);
                                }
                                catch (Exception exx) { Write_trace("unknown item"); }
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Console.WriteLine("Exception while getting a message: {0}", ex.Message);
                        }
                    }
                }

                items12.Offset += foundTask.Items.Count;

                j = items12.Offset;
            }
            while (foundTask.MoreAvailable);

            FindFoldersResults findResultsfold = Appointmentfol.FindFolders(new FolderView(Int32.MaxValue));
            foreach (Folder fol in findResultsfold.Folders)
            {
                // The grown destination string is passed down the recursion but does not affect
                // where entries are written, because writemailbytearray uses destination_temp.
                string destination1 = destination + "//" + fol.DisplayName;


                string folderpath = parentfolderdisplay + "//" + fol.DisplayName;
                Write_trace("Entered backup mails for folder" + fol.DisplayName);
                write_todestination(destination, folderpath, fol.FolderClass.ToString());
                RecursiveMIMEAppointment(ref service, fol, destination1, folderpath);

            }
        }
        /// <summary>
        /// Exports a mail subfolder and every folder below it with the common paging and class
        /// dispatch. Unlike the other recursive exporters, it writes no fldcls.txt marker for the
        /// subfolders it descends into. Errors are logged, and the rest of that folder is dropped.
        /// </summary>
        public static void recursiveExportMAIL(ref ExchangeService service, Folder folder, string destination_folder, string parentfolderdisplay)
        {
            try
            {
                string foldertype = folder.FolderClass;

                ItemView items = new ItemView(100);
                FindItemsResults<Item> findResults = null;

                int j = 0;
                do
                {
                    findResults = folder.FindItems(items);

                    // No Id in this set, but the bound items still carry their ids, so entries
                    // written from the batch still go into Guid_hash.
                    PropertySet itemProps = new PropertySet(ItemSchema.MimeContent, ItemSchema.Subject, ItemSchema.ItemClass);

                    ServiceResponseCollection<GetItemResponse> response = null;
                    try
                    {
                        response = service.BindToItems(findResults.Select(item => item.Id), itemProps);

                    }
                    catch (Exception ex)
                    {
                        Write_trace("failure of batch update:: " + ex.ToString());
                    }
                    if (response == null)
                    {
                        Write_trace("Enetred batchfailure update");
                        Exportonbatchfailure(ref service, ref folder, j, destination_folder, parentfolderdisplay);
                    }
                    else
                    {
                        foreach (GetItemResponse resp in response)
                        {
                            try
                            {
                                Item it = resp.Item;
                                string ittype = it.ItemClass;
                                if (ittype.ToLower().Contains("ipm.note"))
                                {

                                    EmailMessage msgemail = (EmailMessage)it;
                                    writemailbytearray(msgemail.MimeContent.Content, msgemail.Subject, ".eml", destination_folder, parentfolderdisplay,"",it.Id.UniqueId);
                                }
                                else if (ittype.ToLower().Contains("ipm.appointment"))
                                {

                                    Exportindividualappointment(ref service, it, ref itemProps, destination_folder, parentfolderdisplay);
                                }
                                else if (ittype.ToLower().Contains("ipm.contact"))
                                {
                                   
                                    Exportindividualcontact(ref service, it, ref itemProps, destination_folder, parentfolderdisplay);
                                }
                                else if (ittype.ToLower().Contains("ipm.task"))
                                {

                                    Exportindividualtask(ref service, it, ref itemProps, destination_folder, parentfolderdisplay);
                                }
                                else
                                {
                                    try
                                    {
                                        EmailMessage msgemail = (EmailMessage)it;
                                        writemailbytearray(it.MimeContent.Content, it.Subject, ".eml", destination_folder, parentfolderdisplay,"",it.Id.UniqueId);
                                    }
                                    catch (Exception exx) { Write_trace("unknown item"); }
                                }
                            }
                            catch (Exception ex)
                            {
                                System.Console.WriteLine("Exception while getting a message: {0}", ex.Message);
                            }
                        }
                    }
                    items.Offset += findResults.Items.Count;
                    j = items.Offset;
                }
                while (findResults.MoreAvailable);


                FindFoldersResults findResults1 = folder.FindFolders(new FolderView(Int32.MaxValue));
                foreach (Folder fol in findResults1.Folders)
                {
                    // A single "/" separator, e.g. "Inbox/Projects/2024"; the child's items and
                    // its own children use this as their prefix.
                    string folderpath = parentfolderdisplay + "/" + fol.DisplayName;
                    Write_trace("Entered backup mails for folder" + folderpath);
                    recursiveExportMAIL(ref service, fol, destination_folder, folderpath);
                }
            }
            catch (Exception exc) { Write_trace("Error " + exc.ToString()); }
        }

        /// <summary>
        /// Exports a contact subfolder and every folder below it with the common paging and class
        /// dispatch. parentfolder is the archive prefix for this folder's entries and the base for
        /// each child's path.
        /// </summary>
        private static void recursiveExportMIMEContact(ref ExchangeService service, Folder Contactfol, string destination, string parentfolder)
        {

            try
            {
                ItemView items12 = new ItemView(100);

                FindItemsResults<Item> foundTask = null;
                int j = 0;
                do
                {

                    foundTask = Contactfol.FindItems(items12);

                    PropertySet itemProp1 = new PropertySet(ItemSchema.MimeContent, ItemSchema.ItemClass, ItemSchema.Subject);
                    ServiceResponseCollection<GetItemResponse> response1 = null;
                    try
                    {
                        response1 = service.BindToItems(foundTask.Select(item => item.Id), itemProp1);
                    }
                    catch (Exception ex)
                    {
                        Write_trace("failed batch response" + ex.ToString());
                    }
                    if (response1 == null)
                    {
                        Write_trace("Enetred batchfailure update");
                        Exportonbatchfailure(ref service, ref Contactfol, j, destination, parentfolder);
                    }
                    else
                    {
                        foreach (GetItemResponse resp in response1)
                        {
                            try
                            {
                                Item it = resp.Item;
                                string ittype1 = it.ItemClass;
                                if (ittype1.ToLower().Contains("ipm.note"))
                                {

                                    EmailMessage msgemail = (EmailMessage)it;
                                    writemailbytearray(msgemail.MimeContent.Content, msgemail.Subject, ".eml", destination, parentfolder,"",it.Id.UniqueId);




                                }
                                else if (ittype1.ToLower().Contains("ipm.appointment"))
                                {

                                    Exportindividualappointment(ref service, it, ref itemProp1, destination, parentfolder);
                                }
                                else if (ittype1.ToLower().Contains("ipm.contact"))
                                {
                                    Exportindividualcontact(ref service, it, ref itemProp1, destination, parentfolder);
                                }
                                else if (ittype1.ToLower().Contains("ipm.task"))
                                {

                                    Exportindividualtask(ref service, it, ref itemProp1, destination, parentfolder);
                                }
                                else
                                {
                                    try
                                    {
                                        EmailMessage msgemail = (EmailMessage)it;
                                        writemailbytearray(it.MimeContent.Content, it.Subject, ".eml", destination, parentfolder,"",it.Id.UniqueId);
                                    }
                                    catch (Exception ex) { Write_trace("unknown item" + ex.ToString()); }
                                }
                            }
                            catch (Exception ex)
                            {
                                System.Console.WriteLine("Exception while getting a message: {0}", ex.Message);
                            }
                        }
                    }

                    items12.Offset += foundTask.Items.Count;

                    j = items12.Offset;
                }
                while (foundTask.MoreAvailable);

                FindFoldersResults findResultsfold = Contactfol.FindFolders(new FolderView(Int32.MaxValue));
                foreach (Folder fol in findResultsfold.Folders)
                {
                    // The child path doubles as the marker path and as the entry prefix for the
                    // recursion: "Contacts//Team" is written as "Contacts/Team".
                    string destination1 = parentfolder + "//" + fol.DisplayName;

                    write_todestination(destination, destination1, fol.FolderClass.ToString());
                    Write_trace("Entered backup mails for folder" + destination1);
                    recursiveExportMIMEContact(ref service, fol, destination, destination1);
                }

            }
            catch (Exception exc) { Write_trace("Error " + exc.ToString()); }
        }
        /// <summary>
        /// Exports one top-level folder. It first writes the folder's marker with a class string
        /// and then calls the exporter for that class. The comparisons are exact and
        /// case-sensitive, so any other class, including null or derived classes such as
        /// "IPF.Appointment.Birthday", is marked "IPF.Note" and exported by ExportMAIL.
        /// </summary>
        public static void backupEWSmails(ref ExchangeService objservice, ref Folder folder, string destination_folder)
        {
            try
            {

                string displayname = folder.Id.ToString();
                if (folder.FolderClass == "IPF.Appointment")
                {

                    write_todestination(destination_folder, folder.DisplayName, "IPF.Appointment");

                    ExportMIMEAppointment(ref objservice, destination_folder, ref folder);

                }
                else if (folder.FolderClass == "IPF.Contact")
                {
                    write_todestination(destination_folder, folder.DisplayName, "IPF.Contact");

                    ExportMIMEContact(ref objservice, destination_folder, ref folder);
                }
                else if (folder.FolderClass == "IPF.Task")
                {
                    write_todestination(destination_folder, folder.DisplayName, "IPF.Task");
                    ExporttaskITEM(ref objservice, destination_folder, ref folder);
                }
                else
                {
                    write_todestination(destination_folder, folder.DisplayName, "IPF.Note");
                    ExportMAIL(ref objservice, ref folder, destination_folder);
                }

            }
            catch (Exception exc) { Write_trace("Error " + exc.ToString()); }

        }
        /// <summary>
        /// Backs up one mailbox into the archive at destination. The service must already be logged
        /// in and impersonating the mailbox (login365). The gpInbox and gpmailbox references are
        /// overwritten with that mailbox's message root. Each top-level folder is exported in turn;
        /// the id map is then merged into Metadata.txt in the archive's directory and written over
        /// it.
        /// </summary>
        public static void backupmailbox(ref ExchangeService service, ref FolderId gpInbox, ref Mailbox gpmailbox, string username, string destination)
        {
            try
            {
                // Sets the shared archive path that every writer below uses; rollovers during the
                // run change it, so destination_temp may no longer equal destination at the end.
                destination_temp = destination;
                gpmailbox = new Mailbox(username);
                gpInbox = new FolderId(WellKnownFolderName.MsgFolderRoot, gpmailbox);
                Folder curInbox = Folder.Bind(service, gpInbox);
                Console.WriteLine("The " + curInbox.DisplayName + " has " + curInbox.ChildFolderCount + " child folders.");
                curInbox.Load();
                Write_trace("started Backup of Mails for Mailbox" + username);
                // Only direct children of the message root are listed here; deeper levels are
                // reached through each exporter's recursion.
                foreach (Folder folderid in curInbox.FindFolders(new FolderView(Int32.MaxValue)))
                {
                    Folder printfolderid = folderid;
                    string fold = folderid.Id.ToString();
                    Write_trace("Entered backup mails for folder" + folderid.DisplayName);
                    backupEWSmails(ref service, ref printfolderid, destination);
                }

                if (Guid_hash.Count > 0)
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    int occurance = 0;
                    // The metadata file goes to the archive's directory: "C:\bk\box.zip" gives
                    // "C:\bk\Metadata.txt". A destination with no backslash after the first
                    // character writes no metadata.
                    occurance = destination.LastIndexOf("\\");
                    if (occurance > 0)
                    {
                        string occ = destination.Substring(0, occurance);
                        // the zip keeps the items of earlier backups to this folder: their ids stay in the map
                        if (File.Exists(occ + "\\Metadata.txt"))
                        {
                            using (FileStream oldStream = new FileStream(occ + "\\Metadata.txt", FileMode.Open, FileAccess.Read))
                            {
                                // The existing map is read with BinaryFormatter; keys already
                                // present from this run keep this run's value.
                                foreach (DictionaryEntry entry in (Hashtable)bf.Deserialize(oldStream))
                                {
                                    if (!Guid_hash.ContainsKey(entry.Key))
                                    {
                                        Guid_hash.Add(entry.Key, entry.Value);
                                    }
                                }
                            }
                        }
                        // FileMode.Create truncates the file, so the merged map is written over
                        // the old content in full.
                        FileStream oFileStream = new FileStream(occ + "\\Metadata.txt", FileMode.Create, FileAccess.ReadWrite);
                        StreamWriter writedata = new StreamWriter(oFileStream);
                        bf.Serialize(writedata.BaseStream, Guid_hash);
                        writedata.Close();
                        oFileStream.Close();
                    }
                }
                Write_trace("Completed Backup of Mails for Mailbox" + username);



            }

            catch (Exception exc) { Write_trace("Error " + exc.ToString()); }
        }
        /// <summary>
        /// Returns the direct child of the parent whose display name matches folderName
        /// case-insensitively, creating it with class folderType when none exists. Only names are
        /// compared: an existing folder of another class is reused. It returns null when the search
        /// or the creation fails, and logs the error.
        /// </summary>
        private static Folder GetFolder(FolderId parentFolderId, string folderName, string folderType, ref ExchangeService m_exchangeService)
        {

            try
            {
                //try getting the subfolder
                var findResult = m_exchangeService.FindFolders(parentFolderId, new FolderView(Int32.MaxValue));
                foreach (var folder in findResult.Where(folder => folderName.Equals(folder.DisplayName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    // Returns the first match from the folder listing.
                    return folder;
                }

                // try to create the folder if it didn't exist

                Folder childFolder = new Folder(m_exchangeService);
                childFolder.DisplayName = folderName;
                childFolder.FolderClass = folderType;
                try
                {
                    childFolder.Save(parentFolderId);

                    return childFolder;
                }
                catch (Exception exc) { Write_trace("Error " + exc.ToString()); }
            }
            catch (Exception exc) { Write_trace("Error " + exc.ToString()); }

            return null;
        }
        /// <summary>
        /// Top-level counterpart of GetFolder: looks for the name among the direct children of the
        /// message root of the mailbox the service acts for, and creates the folder there with the
        /// given class if missing. An exception from the search itself is not caught here; an
        /// exception during creation returns null.
        /// </summary>
        private static Folder GetTopLevelFolder(string folderName, string folderType, ref ExchangeService m_exchangeService)
        {
            // TopOfInformationStore

            //get a list of all folders in the toplevel of information store
            var findResult = m_exchangeService.FindFolders(WellKnownFolderName.MsgFolderRoot, new FolderView(Int32.MaxValue));
            foreach (var folder in findResult.Where(folder => folderName.Equals(folder.DisplayName, StringComparison.InvariantCultureIgnoreCase)))
            {
                return folder;
            }


            Folder childFolder = new Folder(m_exchangeService);
            childFolder.DisplayName = folderName;
            childFolder.FolderClass = folderType;
            try
            {
                childFolder.Save(WellKnownFolderName.MsgFolderRoot);

                FolderId id = childFolder.Id;
                return childFolder;
            }
            catch (Exception exc) { Write_trace("Error " + exc.ToString()); return null; }
        }

        /// <summary>
        /// Resolves or creates each level of a backslash-separated path and returns the deepest
        /// folder. "Inbox\Projects\A" resolves Inbox at the top level, Projects under it, and A
        /// under Projects. Empty segments from doubled backslashes are skipped. Every created level
        /// gets the same folderType.
        /// </summary>
        public static Folder createfolder(string ewsFolderPath, string folderType, ref ExchangeService m_service)
        {
            string[] folders = ewsFolderPath.Split('\\');
            Folder parent = null;
            Folder targetfolder = null;
            //create full folder path
            for (int i = 0; i < folders.Length; i++)
            {
                if (folders[i] != "")
                {
                    if (i == 0)
                    {
                        parent = GetTopLevelFolder(folders[i], folderType, ref m_service);
                        targetfolder = parent;
                    }
                    else
                    {

                        targetfolder = GetFolder(parent.Id, folders[i], folderType, ref m_service);
                        parent = targetfolder;
                    }



                }

            }
            return targetfolder;
        }
        /// <summary>
        /// Sets folder to the folder for folderpath, taking it from folderhash when present and
        /// otherwise creating the path and caching it. Hashtable returns null for a missing key, so
        /// the cast line does not throw on a cache miss. Errors are swallowed, and folder keeps its
        /// previous value.
        /// </summary>
        public static void checkforfolderid(string folderpath, string folderType, ref ExchangeService service_local, ref Folder folder)
        {
            try
            {
                Folder outlookfolder = null;
                try
                {
                    outlookfolder = (Folder)folderhash[folderpath];
                }
                catch (Exception) { }
                if (outlookfolder == null)
                {
                    folder = createfolder(folderpath, folderType, ref service_local);
                    folderhash.Add(folderpath, folder);
                }
                else
                {
                    folder = outlookfolder;
                }
            }
            catch (Exception exc) { }
        }
        /// <summary>
        /// Restore helper: filepath is an extracted fldcls.txt whose text is the folder class;
        /// empty text defaults to "IPF.Note". Doubled slashes in the display path become
        /// backslashes, so "Inbox//Sub" is created as Inbox\Sub. A single '/' is left as part of a
        /// name.
        /// </summary>
        public static void Getfolderid(string filepath, string folderdisplayname, ref ExchangeService obj_service, ref Folder folder)
        {
            try
            {


                string foldtype = File.ReadAllText(filepath);
                if (foldtype.Length < 1)
                {
                    foldtype = "IPF.Note";
                }
                folderdisplayname = folderdisplayname.Replace("//", "\\");
                checkforfolderid(folderdisplayname, foldtype, ref obj_service, ref folder);
            }
            catch (Exception exc) { }
        }
        /// <summary>
        /// Same as Getfolderid, with the folder class fixed to "IPF.Note" for paths that have no
        /// marker file.
        /// </summary>
        public static void Getfolderid_tem(string folderdisplayname, ref ExchangeService obj_service, ref Folder folder)
        {
            try
            {
                folderdisplayname = folderdisplayname.Replace("//", "\\");
                string foldtype = "IPF.Note";
                checkforfolderid(folderdisplayname, foldtype, ref obj_service, ref folder);
            }
            catch (Exception exc) { }
        }
        /// <summary>
        /// Reverses Base64Encode: base64 to bytes to UTF-8 text. Invalid input returns "".
        /// </summary>
        public static string Base64Decode(string base64EncodedData)
        {
            string answer = "";

            try
            {
                var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
                answer = System.Text.Encoding.UTF8.GetString(base64EncodedBytes);

            }
            catch (Exception ex)
            {
            }
            return answer;
        }

        private static void create_taskrecurrence()
        {


        }
        /// <summary>
        /// Applies the task property document written by Exportindividualtask to task. The first
        /// node of task_string is read as the root, and each child element is matched by name and
        /// written to one property; unknown names are ignored. Most branches have their own try, so
        /// a bad value skips only that property; an exception outside those tries ends the whole
        /// parse silently.
        /// </summary>
        private static void create_task(ref Task task, string task_string)
        {
            try
            {
                string startdate = "";
                string duedate = "";
                string subject = "";
                string totalwork = "";
                string percentage = "";
                string owner = "";
                string billing = "";
                string status = "";
                string actualwork = "";
                string mileage = "";
                string reminderduedate = "";
                string im_portance = "";
                XmlTextReader rdr1 = new XmlTextReader(new StringReader(task_string));
                // DTD processing is prohibited, so entity declarations in the stored document make
                // the read throw instead of being expanded.
                rdr1.DtdProcessing = DtdProcessing.Prohibit;

                task_string = task_string.Replace("<head>", "");
                task_string = task_string.Replace("</head>", "");

                XmlDocument doc1 = new XmlDocument();
                // ReadNode reads one complete node from the reader, here the <root> element with
                // all its children.
                XmlNode node1 = doc1.ReadNode(rdr1);
                foreach (XmlNode n in node1.ChildNodes)
                {

                    if (n.Name == "startdate")
                    {
                        startdate = n.InnerText;
                        // Requires at least two characters, so the empty <startdate></startdate>
                        // written for a task without a start date leaves StartDate unset.
                        if (startdate.Length > 1)
                        {

                            try
                            {
                                task.StartDate = Convert.ToDateTime(startdate);
                            }
                            catch (Exception ex) { }
                        }

                    }
                    else if (n.Name == "CompleteDate")
                    {
                        string completeted_date = n.FirstChild.Value.ToString();
                        
                        if(completeted_date.Length>0)
                        {
                            try {
                              
                            task.CompleteDate = Convert.ToDateTime(completeted_date);
                        }
                            catch (Exception) { }
                        }
                            
                    }
                    else if (n.Name == "duedate")
                    {
                        duedate = n.FirstChild.Value.ToString();

                        if (duedate.Length > 0)
                        {
                            try {
                            task.DueDate = Convert.ToDateTime(duedate);
                        }
                            catch (Exception) { }
                        }
                           
                    }
                    else if (n.Name == "subject")
                    {
                        subject = n.FirstChild.Value.ToString();

                        if (subject.Length > 0)
                        {

                            task.Subject = subject;
                        }
                    }
                    else if (n.Name == "totalwork")
                    {

                        try
                        {
                            totalwork = n.FirstChild.Value.ToString();

                            if (totalwork.Length > 0)
                            {
                                task.TotalWork = Convert.ToInt32(totalwork);
                            }
                        }
                        catch (Exception exc) { }
                    }
                    else if (n.Name == "percentcomplete")
                    {
                        try
                        {
                            percentage = n.FirstChild.Value.ToString();

                            if (percentage.Length > 0)
                            {
                                task.PercentComplete = Convert.ToDouble(percentage);
                            }
                        }
                        catch (Exception exc) { }
                    }
                    else if (n.Name == "ReminderDueBy_minutes")
                    {
                        try
                        {
                            reminderduedate = n.FirstChild.Value.ToString();

                            if (reminderduedate.Length > 0)
                            {
                                task.ReminderMinutesBeforeStart = Convert.ToInt32(reminderduedate);
                            }
                        }
                        catch (Exception exc) { }
                    }
                    else if (n.Name == "owner")
                    {
                        try
                        {
                            owner = n.FirstChild.Value.ToString();


                        }
                        catch (Exception exc) { }

                    }
                    else if (n.Name == "Billing")
                    {
                        try
                        {
                            billing = n.FirstChild.Value.ToString();

                            task.BillingInformation = billing;


                        }
                        catch (Exception exc) { }

                    }
                    else if (n.Name == "Status")
                    {
                        try
                        {
                            status = n.FirstChild.Value.ToString();

                            // The comparisons are against TaskStatus names in lower case, matching
                            // the enum's ToString output written at export; an unknown status
                            // leaves the value already on the task.
                            if (status.ToLower() == "inprogress")
                            {
                                task.Status = TaskStatus.InProgress;
                            }
                            if (status.ToLower() == "deferred")
                            {
                                task.Status = TaskStatus.Deferred;
                            }
                            if (status.ToLower() == "notstarted")
                            {
                                task.Status = TaskStatus.NotStarted;
                            }
                            if (status.ToLower() == "waitingonothers")
                            {
                                task.Status = TaskStatus.WaitingOnOthers;
                            }

                            if (status.ToLower() == "completed")
                            {
                                task.Status = TaskStatus.Completed;
                            }




                        }
                        catch (Exception exc) { }

                    }
                    else if (n.Name == "actualwork")
                    {


                        try
                        {
                            actualwork = n.FirstChild.Value.ToString();


                            if (actualwork != null)
                            {
                                task.ActualWork = Convert.ToInt32(actualwork);
                            }
                        }
                        catch (Exception exc) { }
                    }

                    else if (n.Name == "Listcomp")
                    {
                        try
                        {
                            owner = n.FirstChild.Value.ToString();

                            if (owner.Length > 0)
                            {
                                // ";A;B" splits into "", "A", "B"; the empty first piece is
                                // skipped, so A and B are added to the task's companies.
                                string[] df = Regex.Split(owner, ";");
                                if (df.Length > 0)
                                {
                                    for (int remove = 0; remove < df.Length; remove++)
                                    {
                                        if (df[remove] != "")
                                        {
                                            task.Companies.Add(df[remove]);
                                        }
                                    }
                                }
                            }


                        }
                        catch (Exception exc) { }

                    }
                    else if (n.Name == "Mileage")
                    {
                        try
                        {
                            mileage = n.FirstChild.Value.ToString();

                            if (mileage.Length > 0)
                            {
                                task.Mileage = mileage;
                            }
                        }
                        catch (Exception exc) { }

                    }
                    else if (n.Name == "ReminderDueBy")
                    {
                        try
                        {
                            reminderduedate = n.FirstChild.Value.ToString();
                            if (reminderduedate.Length > 0)
                            {
                                task.ReminderDueBy = Convert.ToDateTime(reminderduedate);
                            }
                        }
                        catch (Exception exc) { }

                    }
                    else if (n.Name == "IsReminderSet")
                    {
                        try
                        {
                            reminderduedate = n.FirstChild.Value.ToString();

                            if (reminderduedate.Length > 0)
                            {
                                // Any value other than "false" (case-insensitive) turns the
                                // reminder on.
                                if (reminderduedate.ToLower() == "false")
                                {
                                    task.IsReminderSet = false;
                                }
                                else
                                {
                                    task.IsReminderSet = true;
                                }
                            }
                        }
                        catch (Exception exc) { }

                    }
                    else if (n.Name == "txtbody")
                    {
                        try
                        {

                            task.Body = Base64Decode(n.FirstChild.Value.ToString());
                        }
                        catch (Exception) { }


                    }
                    else if (n.Name == "importance")
                    {
                        try
                        {
                            im_portance = n.FirstChild.Value.ToString();

                            if (im_portance.Length > 0)
                            {
                                // Exact-case match against the Importance names written by
                                // ToString at export; any other text leaves Importance unchanged.
                                if (im_portance == "Normal")
                                {
                                    task.Importance = Importance.Normal;
                                }
                                if (im_portance == "Low")
                                {
                                    task.Importance = Importance.Low;
                                }
                                if (im_portance == "High")
                                {
                                    task.Importance = Importance.High;
                                }

                            }
                        }
                        catch (Exception exc) { }
                    }

                }



            }
            catch (Exception exc) { }
        }
        /// <summary>
        /// Reads the whole stream as text, then rewinds and closes it. Any failure returns "".
        /// </summary>
        static string StreamToString(Stream stream)
        {
            // convert stream to string
            string txt = string.Empty;

            try
            {
                using (StreamReader sr = new StreamReader(stream))
                {
                    txt = sr.ReadToEnd();
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.Close();

                }
            }
            catch (Exception) { }

            return txt;
        }
        /// <summary>
        /// Parses the task's MIME file with MimeReader and attaches each of its attachments to
        /// task. Each attachment is first written to a tmp folder beside the assembly and then
        /// added from there. Failures for one attachment skip that attachment, and a failure in
        /// parsing skips them all, silently.
        /// </summary>
        private static void uuploadtaskattachment(ref Task task, string filepath)
        {
            try
            {
                string path = filepath;
                string toppath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                toppath = toppath + "\\tmp";

                Directory.CreateDirectory(toppath);
                glib.Email.MimeReader reader = new MimeReader();
                glib.Email.RxMailMessage message = reader.GetEmail(path);

                System.Net.Mail.AttachmentCollection attachments = message.Attachments;
                foreach (System.Net.Mail.Attachment attachmentData in attachments)
                {
                    try
                    {

                        Stream stream = attachmentData.ContentStream;

                        // Path.GetFileName drops any directory part of the attachment name, and
                        // the check below skips any name whose resolved folder is not tmp itself,
                        // so attachment files are written only directly inside tmp.
                        string attachmentPath = Path.GetFullPath(Path.Combine(toppath, Path.GetFileName(attachmentData.Name)));
                        if (!string.Equals(Path.GetDirectoryName(attachmentPath), Path.GetFullPath(toppath).TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        using (FileStream myFile = File.Create(attachmentPath))
                        {
                            // Rewinds streams that support it, because the parser may have left
                            // the position at the end.
                            if (stream.CanSeek)
                            {
                                stream.Seek(0, SeekOrigin.Begin);
                            }
                            stream.CopyTo(myFile);
                        }
                        task.Attachments.AddFileAttachment(attachmentPath);
                    }
                    catch (Exception exc) { }
                }
                foreach (AlternateView altView in message.AlternateViews)
                {
                    if (string.Compare(altView.ContentType.MediaType, "text/plain", true) == 0)
                    {
                        var msgText = StreamToString(altView.ContentStream);
                    }

                    if (string.Compare(altView.ContentType.MediaType, "text/html", true) == 0)
                    {
                        var htmlText = StreamToString(altView.ContentStream);
                    }
                }
            }
            catch (Exception exc) { }
        }
        /// <summary>
        /// Restores one exported task. It binds the existing task when Guid_restore holds an id for
        /// zipfilename, and otherwise (or when that bind fails) starts a new one. Attachments come
        /// from the MIME file at path and properties from the taskprop document. The result is
        /// saved into folder, or, for a bound task whose Save is rejected, written with Update.
        /// </summary>
        private static void uploaditemtask(ref ExchangeService service, ref FolderId folder, string path, string zipfilename = "", string taskprop = "")
        {
            try
            {
                string filetype1 = path;


                Task task12 = null;
                // zipfilename is the lookup key; a missing key gives null, and a new task is
                // built.
                string bin_id = (string)Guid_restore[zipfilename];
                bool server_copy = false;
                if (bin_id != null)
                {
                    try
                    {
                        task12 = Task.Bind(service, new ItemId(bin_id));
                        server_copy = true;

                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    task12 = new Task(service);
                }
                if (!server_copy)
                {
                    task12 = new Task(service);
                }


                // Attachments are added before the properties are applied.
                uuploadtaskattachment(ref task12, filetype1);
                if (taskprop.Length > 0)
                {
                    create_task(ref task12, taskprop);
                }
                try
                {
                    task12.Save(folder);
                }
                catch (Exception eaw)
                {
                    try
                    {

                        task12.Update(ConflictResolutionMode.AutoResolve);
                    }
                    catch (Exception excs)
                    {
                        Write_trace("Error " + eaw.ToString());
                    }
                }

                task12 = null;


            }
            catch (Exception exc) { Write_trace("Error " + exc.ToString()); }
        }
        /// <summary>
        /// Restores one mail item from an .eml file. It binds the existing message when
        /// Guid_restore holds an id for zipfilename and otherwise creates a new one, loads the
        /// file's raw bytes as MIME content, and saves into folder. When Save is rejected for a
        /// bound message, it writes the change with Update. Every failure is swallowed.
        /// </summary>
        private static void uploaditemmail(ref ExchangeService service, ref FolderId folder, string path, string zipfilename = "")
        {
            try
            {

                string filetype1 = path;
                EmailMessage emailmsg = null;

                string bin_id = (string)Guid_restore[zipfilename];
                bool server_copy = false;
                if (bin_id != null)
                {
                    try
                    {
                        emailmsg = EmailMessage.Bind(service, new ItemId(bin_id));
                        server_copy = true;

                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    emailmsg = new EmailMessage(service);
                }
                if (!server_copy)
                {
                    emailmsg = new EmailMessage(service);
                }
                if (emailmsg == null)
                {
                    return;
                }
                using (FileStream fs = new FileStream(filetype1, FileMode.Open, FileAccess.Read))
                {
                    byte[] readByte = new byte[fs.Length];
                    int length1 = (int)fs.Length;
                    int file_pos = 0;
                    // Read may return fewer bytes than asked, so it loops until the whole file is
                    // in the buffer or the stream ends early.
                    while (length1 > 0)
                    {
                        int length2 = fs.Read(readByte, file_pos, length1);
                        if (length2 == 0)
                        {
                            break;
                        }
                        file_pos += length2;
                        length1 -= length2;

                    }
                    // The server builds the message's headers, body and attachments from these
                    // bytes.
                    emailmsg.MimeContent = new MimeContent("UTF-8", readByte);
                }


                {

                    // Integer extended property with tag 0x0E0F, set to 1 before saving.
                    ExtendedPropertyDefinition pro = new ExtendedPropertyDefinition(0x0E0F, MapiPropertyType.Integer);

                    emailmsg.SetExtendedProperty(pro, 1);

                    try
                    {
                        emailmsg.Save(folder);
                    }
                    catch (Exception eaw)
                    {
                        try
                        {
                            emailmsg.Update(ConflictResolutionMode.AutoResolve);
                        }
                        catch (Exception excs)
                        {
                            Write_trace("Error " + eaw.ToString());
                        }
                    }
                    emailmsg = null;
                }
            }
            catch (Exception ex1) { }

        }
        /// <summary>
        /// Restores one contact from a .vcf file. Each line is split at its first ':'. Property
        /// names handled here are kept in local variables (checked in order; the first matching
        /// prefix wins), and the rest go through ImportContactDetail into the dictionary. The
        /// contact is then bound or created, given the local values, and handed to CreateContact
        /// with the dictionary, which saves it. Any failure is swallowed, so a bad card restores
        /// nothing.
        /// </summary>
        private static void uploaditemcontact(ref ExchangeService service, ref FolderId folder, string path, string zipfilename = "")
        {
            try
            {
                string note_content = "", company = "", assistname = "", title = "", ImAddress1 = "",
                       last_name = "", middle_name = "", first_name = "", prefix = "", generation = "",
                       businessFax = "", hometelephone2 = "", home_stelephone = "",
                       birthday = "", aniiversary = "";
                string spouse = "";

                string nickname = "";


                string car_phone = "";

                string radioPhone = "";

                string telextype = "";


                string businessfax2 = "";
                string pagernumber = "";
                string homefax = "";
                string assisphonenumber = "";

                string telextty = "";

                string ttydd_phone = "";

                string callback_phone = "";
                string officephone = "";
                Dictionary<ContactSchemaProperties, string> contactInfo =
           new Dictionary<ContactSchemaProperties, string>();

                using (StreamReader reader = new StreamReader(path))
                {
                  

                    bool processingPropertyBlock = true;
                    string line;
                    do
                    {
                        // At the end of the file, line is null; the null check below continues,
                        // which in a do-while jumps to the condition, and that ends the loop.
                        line = reader.ReadLine();

                        if (string.IsNullOrWhiteSpace(line))
                        {
                            continue;
                        }
                        int propStartPos = line.IndexOf(":");


                        if (propStartPos >= 0)
                        {
                            string keyName = null;
                            string keyValue = null;
                            // The N property becomes the synthetic key "Names", which
                            // ImportContactDetail later turns into Surname and GivenName as well.
                            if (line.StartsWith("N:") || line.StartsWith("N;LANGUAGE"))
                            {
                                if (line.StartsWith("N:") || line.StartsWith("N;LANGUAGE"))
                                {
                                    try
                                    {
                                        keyName = "Names";
                                        keyValue = line.Substring(propStartPos + 1);

                                        string[] names = keyValue.Split(new char[] { ';' });
                                        // N has five fields: family; given; middle; prefix;
                                        // suffix. "N:Doe;John" passes the length test, sets last
                                        // and first name, then throws at names[2]; middle name,
                                        // prefix and generation stay "".
                                        if (names.Length >= 2)
                                        {
                                            last_name = names[0];
                                            first_name = names[1];
                                            middle_name = names[2];
                                            prefix = names[3];
                                            generation = names[4];
                                        }
                                    }
                                    catch (Exception exc) { }
                                }

                            }
                            else
                            {
                                keyName = line.Substring(0, propStartPos);
                                keyValue = line.Substring(propStartPos + 1);

                                // A following line is taken as part of the address unless it
                                // starts with "LABEL;". That line is consumed either way, so a
                                // LABEL line is never passed on as a property.
                                if (keyName.StartsWith("ADR;"))
                                {

                                    string label = "";
                                    label = reader.ReadLine();
                                    if (!label.StartsWith("LABEL;"))
                                    {
                                        keyValue += label;
                                    }
                                }
                            }
                            if (keyName == null)
                            {
                                continue;
                            }
                            // NOTE is tested separately from the chain below, so a note line still
                            // falls through to the else branch and is also passed to
                            // ImportContactDetail, which ignores it.
                            if (keyName.StartsWith("NOTE"))
                            {
                                note_content = keyValue;

                            }
                            // Order matters: "TEL;TYPE=WORK,FAX", "TEL;TYPE=VOICE" and
                            // "TEL;TYPE=HOME,FAX" each have their own branch, so they never reach
                            // ImportTelephone. Remaining TEL lines, such as WORK, HOME and CELL,
                            // are handled there.
                            if (keyName.StartsWith("TEL;TYPE=FAX"))
                            {
                                businessfax2 = keyValue;
                            }

                            else if (keyName.StartsWith("EMAIL;TYPE=TLX"))
                            {
                                telextype = keyValue;
                            }
                            else if (keyName.StartsWith("TEL;TYPE=PAGER"))
                            {
                                pagernumber = keyValue;
                            }
                            else if (keyName.StartsWith("X-MS-TEL;TYPE=ASSISTANT"))
                            {
                                assisphonenumber = keyValue;
                            }
                            else if (keyName.StartsWith("X-MS-TEL;TYPE=TTYTDD"))
                            {
                                ttydd_phone = keyValue;
                            }
                            else if (keyName.StartsWith("X-MS-TEL;TYPE=CALLBACK"))
                            {
                                callback_phone = keyValue;
                            }
                            else if (keyName.StartsWith("X-MS-TEL;TYPE=COMPANY"))
                            {
                                officephone = keyValue;
                            }
                            else if (keyName.StartsWith("X-MS-TEL;TYPE=RADIO"))
                            {
                                radioPhone = keyValue;
                            }
                            else if (keyName.StartsWith("X-MS-SPOUSE;TYPE=N"))
                            {
                                spouse = keyValue;
                            }
                            else if (keyName.StartsWith("NICKNAME"))
                            {
                                nickname = keyValue;
                            }
                            else if (keyName.StartsWith("X-MS-INTERESTS"))
                            {
                            }
                            else if (keyName.StartsWith("URL;TYPE=HOME"))
                            {
                                homefax = keyValue;
                            }
                            else if (keyName.StartsWith("URL;TYPE=WORK"))
                            {
                                telextty = keyValue;
                            }
                            else if (keyName.StartsWith("BDAY;"))
                            {
                                birthday = keyValue;

                            }

                            else if (keyName.StartsWith("X-MS-ANNIVERSARY;"))
                            {
                                aniiversary = keyValue;

                            }



                            else if (keyName.StartsWith("X-MS-MANAGER"))
                            {
                                company = keyValue;

                            }
                            else if (keyName.StartsWith("X-MS-ASSISTANT"))
                            {
                                assistname = keyValue;

                            }
                            else if (keyName.StartsWith("X-MS-IMADDRESS"))
                            {
                                ImAddress1 = keyValue;

                            }
                            else if (keyName.StartsWith("TITLE"))
                            {
                                title = keyValue;

                            }
                            else if (keyName.StartsWith("TEL;TYPE=WORK,FAX"))
                            {
                                businessFax = keyValue;

                            }
                            else if (keyName.StartsWith("TEL;TYPE=CAR"))
                            {
                                car_phone = keyValue;

                            }


                            else if (keyName.StartsWith("TEL;TYPE=VOICE"))
                            {
                                home_stelephone = keyValue;

                            }



                            else if (keyName.StartsWith("TEL;TYPE=HOME,FAX"))
                            {
                                hometelephone2 = keyValue;

                            }

                            else
                            {
                                try
                                {
                                    ImportContactDetail(contactInfo, keyName, keyValue, reader);
                                }
                                catch (Exception exc) { }
                            }
                        }

                    } while (line != null);

                    if (processingPropertyBlock)
                    {



                        // Same rebinding rule as the other uploaders: an id found in Guid_restore
                        // is bound, and a failed bind or missing id gives a new contact.
                        string bin_id = (string)Guid_restore[zipfilename];
                        Contact contact = null;
                        if (bin_id != null)
                        {
                            try
                            {


                                contact = Contact.Bind(service, new ItemId(bin_id));

                            }
                            catch (Exception ewr)
                            {
                                contact = new Contact(service);
                            }
                        }
                        else
                        {
                            contact = new Contact(service);
                        }



                        // These values are set unconditionally: fields missing from the card are
                        // written as "", which replaces what a bound contact held.
                        contact.JobTitle = title;
                        contact.AssistantName = assistname;

                        contact.Manager = company;
                        contact.FileAsMapping = FileAsMapping.SurnameCommaGivenName;
                        contact.Body = note_content;

                        contact.Surname = last_name;



                        contact.GivenName = first_name;
                        contact.MiddleName = middle_name;
                        contact.Generation = generation;



                        contact.PhoneNumbers[PhoneNumberKey.BusinessFax] = businessFax;
                        contact.PhoneNumbers[PhoneNumberKey.HomeFax] = hometelephone2;

                        contact.PhoneNumbers[PhoneNumberKey.CompanyMainPhone] = officephone;
                        contact.PhoneNumbers[PhoneNumberKey.Callback] = callback_phone;

                        contact.PhoneNumbers[PhoneNumberKey.AssistantPhone] = assisphonenumber;
                        contact.PhoneNumbers[PhoneNumberKey.RadioPhone] = radioPhone;

                        contact.PhoneNumbers[PhoneNumberKey.TtyTddPhone] = ttydd_phone;
                        contact.PhoneNumbers[PhoneNumberKey.Pager] = pagernumber;

                        contact.PhoneNumbers[PhoneNumberKey.Telex] = telextype;


                        contact.PhoneNumbers[PhoneNumberKey.CarPhone] = car_phone;

                        contact.PhoneNumbers[PhoneNumberKey.OtherTelephone] = home_stelephone;
                        contact.PhoneNumbers[PhoneNumberKey.OtherFax] = businessfax2;

                        contact.NickName = nickname;


                        contact.SpouseName = spouse;

                        try {
                            // The dictionary indexer throws KeyNotFoundException when the card had
                            // no work address; the surrounding catch skips the office location
                            // then.
                            string office_locationedit = contactInfo[ContactSchemaProperties.OfficeLocation];
                            if (office_locationedit.Length > 0)
                            {
                                try
                                {
                                    ExtendedPropertyDefinition extendedPropertyOfficeLocation = new ExtendedPropertyDefinition(0x3A19, MapiPropertyType.String);

                                    contact.SetExtendedProperty(extendedPropertyOfficeLocation, office_locationedit);
                                }
                                catch (Exception) { }
                            }
                        } catch (Exception) { }
                       


                        try
                        {
                            // Convert.ToDateTime("") throws, so a card without BDAY leaves
                            // Birthday unset; CreateContact can still set it from the dictionary.
                            contact.Birthday = Convert.ToDateTime(birthday);
                        }
                        catch (Exception exc) { }

                        try
                        {
                            contact.WeddingAnniversary = Convert.ToDateTime(aniiversary);
                        }
                        catch (Exception exc) { }
                        // URL values are written as string extended properties: the work URL is
                        // held in telextty, the home URL in homefax.
                        if (telextty.Length > 0)
                        {
                            try
                            {
                                ExtendedPropertyDefinition extendedPropertyOfficeLocation = new ExtendedPropertyDefinition(0x3A51, MapiPropertyType.String);
                                contact.SetExtendedProperty(extendedPropertyOfficeLocation, telextty);
                            }
                            catch (Exception exc) { }
                        }
                        if (homefax.Length > 0)
                        {
                            try
                            {
                                ExtendedPropertyDefinition extendedPropertyURLHOME = new ExtendedPropertyDefinition(0x3A50, MapiPropertyType.String);

                                contact.SetExtendedProperty(extendedPropertyURLHOME, homefax);
                            }
                            catch (Exception exc) { }
                        }
                        if (ImAddress1.Length > 0)
                        {

                            try
                            {
                                if (ImAddress1.Contains(";"))
                                {
                                    try
                                    {
                                        // Empty pieces are dropped. One to three addresses fill
                                        // the IM slots in order; with four or more pieces none of
                                        // the branches applies, and no IM address is set.
                                        string[] impaddr = ImAddress1.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                                        if (impaddr.Length > 0)
                                        {

                                            if (impaddr.Length == 1)
                                            {
                                                contact.ImAddresses[ImAddressKey.ImAddress1] = impaddr[0];
                                            }
                                            if (impaddr.Length == 2)
                                            {
                                                contact.ImAddresses[ImAddressKey.ImAddress1] = impaddr[0];
                                                contact.ImAddresses[ImAddressKey.ImAddress2] = impaddr[1];
                                            }
                                            if (impaddr.Length == 3)
                                            {
                                                contact.ImAddresses[ImAddressKey.ImAddress1] = impaddr[0];
                                                contact.ImAddresses[ImAddressKey.ImAddress2] = impaddr[1];
                                                contact.ImAddresses[ImAddressKey.ImAddress3] = impaddr[2];


                                            }


                                        }
                                    }
                                    catch (Exception exx) { }
                                }
                                else
                                {
                                    contact.ImAddresses[ImAddressKey.ImAddress1] = ImAddress1;
                                }
                            }
                            catch (Exception exc) { }
                        }
                        // The name prefix from N is written as a string extended property, since
                        // this method sets no Contact property for it.
                        if (prefix.Length > 0)
                        {
                            try
                            {
                                ExtendedPropertyDefinition extendedProperty1 = new ExtendedPropertyDefinition(0x3A45, MapiPropertyType.String);

                                contact.SetExtendedProperty(extendedProperty1, prefix);
                            }
                            catch (Exception exc) { }
                        }

                        CreateContact(service, contactInfo, folder, ref contact, zipfilename);
                    }




                }


            }
            catch (Exception exc) { }
        }
        /// <summary>
        /// Restores one appointment from an .ics file plus its attendee text. It binds the existing
        /// appointment when Guid_restore holds an id for zipfilename, otherwise creates one, loads
        /// the MIME bytes, adds the listed attendees, and saves into folder. When Save is rejected
        /// for a bound appointment, it writes the change with Update.
        /// </summary>
        private static void uploaditemappointment(ref ExchangeService service, ref FolderId folder, string path, string zipfilename = "", string attendeee_result = "")
        {
            try
            {
                Appointment pa12 = null;
                string required_attendee = "";
                string optional_attendee = "";
                try
                {

                    if (attendeee_result.Length > 0)
                    {
                        // The attendee text has one line per list, split on this machine's newline
                        // sequence, the same one Exportindividualappointment used.
                        string[] appo = Regex.Split(attendeee_result, Environment.NewLine);
                        if (appo.Length > 0)
                        {
                            for (int ap = 0; ap < appo.Length; ap++)
                            {
                                if (appo[ap].Contains("Required ="))
                                {
                                    // "Required =" is exactly 10 characters, so "Required
                                    // =;a@x;b@y" leaves ";a@x;b@y"; the same holds for "Optional
                                    // =".
                                    required_attendee = appo[ap].Substring(10);
                                }
                                if (appo[ap].Contains("Optional ="))
                                {
                                    optional_attendee = appo[ap].Substring(10);
                                }
                            }
                        }
                    }
                }
                catch (Exception) { }

                string bin_id = (string)Guid_restore[zipfilename];
                bool server_copy = false;
                if (bin_id != null)
                {
                    try
                    {
                        pa12 = Appointment.Bind(service, new ItemId(bin_id));
                        server_copy = true;

                    }
                    catch (Exception exc)
                    {
                    }
                }
                else
                {
                    pa12 = new Appointment(service);
                }
                if (!server_copy)
                {
                    pa12 = new Appointment(service);
                }

                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    byte[] readByte = new byte[fs.Length];
                    int length1 = (int)fs.Length;
                    int file_pos = 0;
                    while (length1 > 0)
                    {
                        int length2 = fs.Read(readByte, file_pos, length1);
                        if (length2 == 0)
                        {
                            break;
                        }
                        file_pos += length2;
                        length1 -= length2;

                    }
                    // The MIME bytes are set first, and the attendees below are added on top of
                    // whatever the .ics content held.
                    pa12.MimeContent = new MimeContent("UTF-8", readByte);
                }
                if (required_attendee.Length > 0)
                {
                    try
                    {
                        // ";a@x;b@y" splits into "", "a@x", "b@y"; the empty piece is skipped, and
                        // each remaining address is added as an attendee.
                        string[] reg1 = Regex.Split(required_attendee, ";");
                        if (reg1.Length > 0)
                        {
                            for (int reqstore = 0; reqstore < reg1.Length; reqstore++)
                            {
                                if (reg1[reqstore] != "")
                                {
                                    pa12.RequiredAttendees.Add(reg1[reqstore]);
                                }
                            }
                        }
                    }
                    catch (Exception exc) { }
                }
                if (optional_attendee.Length > 0)
                {
                    try
                    {
                        string[] optattendee = Regex.Split(optional_attendee, ";");
                        if (optattendee.Length > 0)
                        {
                            for (int reqoptional = 0; reqoptional < optattendee.Length; reqoptional++)
                            {
                                if (optattendee[reqoptional] != "")
                                {
                                    pa12.OptionalAttendees.Add(optattendee[reqoptional]);
                                }
                            }
                        }
                    }
                    catch (Exception exc) { }
                }
                try
                {
                    pa12.Save(folder);
                }
                catch (Exception eaw)
                {
                    try
                    {

                        pa12.Update(ConflictResolutionMode.AutoResolve);
                    }
                    catch (Exception excs)
                    {
                        Write_trace("Error " + eaw.ToString());
                    }
                }
            }
            catch (Exception exc) { }
        }

        /// <summary>
        /// Restores one extracted file into folder, choosing the uploader by the file's extension.
        /// zipfile is the key into Guid_restore, and attendee_task carries the .attendee text for
        /// appointments or the .taskprop text for tasks. Files with other extensions are uploaded
        /// as mail with an empty key, so they always become new items.
        /// </summary>
        public static void uploadmailitems(ref ExchangeService obj_service, ref Folder folder, string destinationfile, string zipfile = "", string attendee_task = "")
        {
            try
            {
                string filetype;
                FolderId folderid = folder.Id;
                int index13 = destinationfile.LastIndexOf("/");
                if (index13 > 0)
                {
                    string ib1 = destinationfile.Substring(0, index13);
                }

                // GetExtension keeps the dot and the case, so ".ICS" or ".EML" fall through to the
                // mail branch.
                filetype = System.IO.Path.GetExtension(destinationfile);

                if (filetype == ".ics")
                {
                    uploaditemappointment(ref obj_service, ref folderid, destinationfile, zipfile, attendee_task);
                }
                else if (filetype == ".vcf")
                {
                    uploaditemcontact(ref obj_service, ref folderid, destinationfile, zipfile);
                }
                else if (filetype == ".task")
                {
                    uploaditemtask(ref obj_service, ref folderid, destinationfile, zipfile, attendee_task);
                }
                else if (filetype == ".eml")
                {
                    uploaditemmail(ref obj_service, ref folderid, destinationfile, zipfile);
                }
                else
                {
                    uploaditemmail(ref obj_service, ref folderid, destinationfile, "");
                }
            }
            catch (Exception exc) { }


        }
        public void Get_attendeee(string zipfilepath)
        {
        }


        /// <summary>
        /// Runs a restore out of process. It writes the administrator, username, password and file
        /// path, one per line, to officecred.txt beside the assembly, starts the helper executable
        /// there with that file and "restore" as quoted arguments, and checks once a second until
        /// it exits. The file is then deleted. Line order differs from DobackupEWS, which writes
        /// the password second.
        /// </summary>
        public void Dorestore(string global_administrator, string username, string password, string destinationfile)
        {
            try
            {
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string fileName = Path.Combine(path, "office365bkp.exe");
                using (StreamWriter writer = new StreamWriter(path + "\\officecred.txt"))
                {
                    writer.WriteLine(global_administrator);
                    writer.WriteLine(username);
                    writer.WriteLine(password);
                    writer.WriteLine(destinationfile);
                }

                string cmdline1 = "";

                if (File.Exists(path + "\\officecred.txt"))
                {

                    // Quoted so paths with spaces stay one argument. If the file cannot be found,
                    // the helper is started with no arguments.
                    cmdline1 = '"' + path + "\\officecred.txt" + '"' + " " + '"' + "restore" + '"';
                }
                var process = System.Diagnostics.Process.Start(new ProcessStartInfo(fileName, cmdline1) { UseShellExecute = false, ErrorDialog = false, CreateNoWindow = true, RedirectStandardOutput = false, Verb = "runas", WindowStyle = ProcessWindowStyle.Hidden });

                // There is no timeout or cancel check here: the call returns only when the helper
                // exits.
                do
                {
                    Thread.Sleep(1000);
                }
                while (!process.HasExited);
                try { File.Delete(path + "\\officecred.txt"); } catch (Exception) { }
            }
            catch (Exception exc) { Write_trace("Error in Restore function" + exc.ToString()); }
        }
 
        /// <summary>
        /// Returns the first line of IBLocalService.txt beside the assembly, read as ASCII, as the
        /// local working path for logs and status files. A missing file or a read error gives "";
        /// an empty file gives null, since ReadLine returns null.
        /// </summary>
        public static string get_iblocalpath()
        {
            string path = "";
            try
            {
                string progPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);


                if (File.Exists(progPath + "\\IBLocalService.txt"))
                {
                    StreamReader streamReader = new StreamReader(progPath + "\\IBLocalService.txt", Encoding.ASCII);
                    if (streamReader != null)
                    {
                        path = streamReader.ReadLine();
                        streamReader.Close();
                    }
                }





            }
            catch
            {
            }



            return path;
        }
        /// <summary>
        /// Reports whether a cancel was requested: with termcomp false, it reads the first line of
        /// sch_term_office365.txt under the working path and returns true only when that line is
        /// exactly "3". A missing or unreadable file counts as no cancel; termcomp true always
        /// returns false.
        /// </summary>
        public bool checkforcancel(string filename, bool termcomp)
        {
            bool response = false;
            string ibvActiveDir = filepath_trace;
            if (ibvActiveDir.Length < 1)
            {
                ibvActiveDir = get_iblocalpath();
            }
            if (termcomp == false)
            {
                ibvActiveDir = ibvActiveDir + "\\sch_term_office365.txt";


                try
                {
                    StreamReader streamReader = new StreamReader(ibvActiveDir, Encoding.ASCII);
                    if (streamReader != null)
                    {
                        string countval = streamReader.ReadLine();
                        if (countval == "3")
                        {
                            Write_trace("filepath for cancel " + countval);
                            response = true;
                        }
                        else
                        {
                            Write_trace("filepath for cancel " + countval);
                            response = false;
                        }
                        streamReader.Close();
                    }
                }
                catch
                {
                    response = false;
                }
                return response;
            }

            return false;
        }
        /// <summary>
        /// Runs a backup out of process and reports whether it may be treated as successful. It
        /// writes the administrator, password, username and destination to officecred.txt beside
        /// the assembly, starts the helper with "backup", and waits for it, checking for a cancel
        /// about once a minute. Afterwards it deletes the file and reads an error file. Exceptions
        /// are swallowed, so the result changes only through a cancel or the error file.
        /// </summary>
        public bool DobackupEWS(string global_administrator, string password, string username, string destinationpath)
        {
            bool success = true;
            try
            {

                filepath_trace = get_iblocalpath();
                Write_trace("get_iblocalpath " + filepath_trace + filepath_trace);

                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string fileName = Path.Combine(path, "office365bkp.exe");
                using (StreamWriter writer = new StreamWriter(path + "\\officecred.txt"))
                {
                    writer.WriteLine(global_administrator);
                    writer.WriteLine(password);
                    writer.WriteLine(username);
                    writer.WriteLine(destinationpath);
                }
                {
                    string cmdline1 = "";

                    if (File.Exists(path + "\\officecred.txt"))
                    {

                        cmdline1 = '"' + path + "\\officecred.txt" + '"' + " " + '"' + "backup" + '"';
                        Write_trace("cmdline" + cmdline1);
                    }
                    var process = System.Diagnostics.Process.Start(new ProcessStartInfo(fileName, cmdline1) { UseShellExecute = false, ErrorDialog = false, CreateNoWindow = true, RedirectStandardOutput = false, Verb = "runas", WindowStyle = ProcessWindowStyle.Hidden });
                    {
                        int canc = 0;
                        // canc counts one-second sleeps. The first cancel check runs after the
                        // 61st sleep (when canc reaches 60) and resets the count, so later checks
                        // come every 60 seconds.
                        do
                        {
                            Thread.Sleep(1000);
                            if (canc == 60)
                            {
                                canc = 0;
                                bool cancel = checkforcancel("", false);
                                if (cancel == true)
                                {
                                    // A cancel kills the helper and breaks out of the loop; the
                                    // credential file is still deleted below.
                                    process.Kill();
                                    success = false;
                                    break;
                                }

                            }
                            canc++;
                        }
                        while (!process.HasExited);
                        try { File.Delete(path + "\\officecred.txt"); } catch (Exception) { }

                        string errorvalue = "";
                        try
                        {
                            string ipath = get_iblocalpath();
                            // The helper's error file sits in IBCOMMON under the working path, the
                            // same folder the trace log uses.
                            ipath = ipath + "\\IBCOMMON\\office365Error.txt";

                            if (File.Exists(ipath) == true)
                            {

                                StreamReader objReader = new StreamReader(ipath);

                                if (objReader != null)
                                {
                                    Write_trace("error code" + errorvalue);
                                    errorvalue = objReader.ReadToEnd();
                                    objReader.Close();
                                }
                            }
                        }
                        catch (Exception exc) { }

                        // Any '3' anywhere in the error text marks failure, so "3" and "13" both
                        // give false; an empty or missing file leaves success true.
                        if (errorvalue.Contains("3"))
                        {
                            success = false;
                        }
                    }
                }
            }
            catch (Exception exc) { }
            return success;
        }

        /// <summary>
        /// Holds no state of its own; instances share the static fields with every other caller in
        /// the process.
        /// </summary>
        public 

        office365bkp()
        {

        }
    }
}
