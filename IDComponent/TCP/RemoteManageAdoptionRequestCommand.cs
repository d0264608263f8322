/*
 * Carries the details of an adopted backup location in plain settable properties; the full
 * constructor copies each of its seven arguments into a property, with ProfileName held by the
 * base message.
 */
namespace IDComponent.TCP
{
    /// <summary>The computer adopted an existing backup location (bucket) of the account.</summary>
    public class RemoteManageAdoptionRequestCommand : TCPMessage
    {
        public RemoteManageAdoptionRequestCommand()
        {
        }

        /// <summary>
        /// The first four parameters are all strings, so swapping any of them still compiles and
        /// sends the wrong values.
        /// </summary>
        public RemoteManageAdoptionRequestCommand(string userName, string profileName, string location, string uid, bool isOldDataRequired, string deviceId, bool isNewBucket)
        {
            UserName = userName;
            ProfileName = profileName;
            Location = location;
            UID = uid;
            IsOldDataRequired = isOldDataRequired;
            DeviceId = deviceId;
            IsNewBucket = isNewBucket;
        }

        public string UserName { get; set; }

        public string Location { get; set; }

        public string UID { get; set; }

        public bool IsOldDataRequired { get; set; }

        public string DeviceId { get; set; }

        public bool IsNewBucket { get; set; }
    }
}
