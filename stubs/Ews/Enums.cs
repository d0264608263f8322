// Stand-in for the EWS managed API (Microsoft.Exchange.WebServices.Data): the enums and keys the callers use.
namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// Five names only; the library lists many more.
    /// </summary>
    public enum WellKnownFolderName { MsgFolderRoot, Inbox, Calendar, Contacts, Tasks }

    public enum ConnectingIdType { PrincipalName, SID, SmtpAddress }

    public enum ResolveNameSearchLocation { DirectoryOnly, DirectoryThenContacts, ContactsOnly, ContactsThenDirectory }

    public enum BasePropertySet { IdOnly, FirstClassProperties }

    public enum OffsetBasePoint { Beginning, End }

    public enum ConflictResolutionMode { NeverOverwrite, AutoResolve, AlwaysOverwrite }

    public enum MailboxType { Unknown, OneOff, Mailbox, PublicFolder, PublicGroup, ContactGroup, Contact }

    public enum MapiPropertyType { Integer, String, Boolean, SystemTime, Binary }

    /// <summary>
    /// Three values and no [Flags]; the library's TraceFlags is a flags enum with many more, All
    /// among them.
    /// </summary>
    public enum TraceFlags { None = 0, EwsRequest = 1, EwsResponse = 2 }

    public enum TaskStatus { NotStarted, InProgress, Completed, WaitingOnOthers, Deferred }

    public enum Importance { Low, Normal, High }

    public enum Sensitivity { Normal, Personal, Private, Confidential }

    public enum FileAsMapping { None, SurnameCommaGivenName, GivenNameSpaceSurname, SurnameGivenNameMiddleSuffix }

    public enum EmailAddressKey { EmailAddress1, EmailAddress2, EmailAddress3 }

    public enum ImAddressKey { ImAddress1, ImAddress2, ImAddress3 }

    public enum PhysicalAddressKey { Business, Home, Other }

    public enum PhoneNumberKey
    {
        AssistantPhone, BusinessFax, BusinessPhone, BusinessPhone2, Callback, CarPhone, CompanyMainPhone, HomeFax,
        HomePhone, HomePhone2, Isdn, MobilePhone, OtherFax, OtherTelephone, Pager, PrimaryPhone, RadioPhone, Telex, TtyTddPhone
    }
}
