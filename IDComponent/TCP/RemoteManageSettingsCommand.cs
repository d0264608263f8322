/*
 * Reports one changed setting of a user: the constructor copies the setting's name and value, the
 * profile, the Contents text and a name-change flag into the message.
 */
namespace IDComponent.TCP
{
    /// <summary>Settings of a user changed; the service passes them on to remote management.</summary>
    public class RemoteManageSettingsCommand : TCPMessage
    {
        public RemoteManageSettingsCommand()
        {
        }

        /// <summary>
        /// The first five parameters are all strings, so swapping settingName and settingValue
        /// still compiles.
        /// </summary>
        public RemoteManageSettingsCommand(string userName, string profileName, string settingName, string settingValue, string contents, bool isNameChanged)
        {
            UserName = userName;
            ProfileName = profileName;
            SettingName = settingName;
            SettingValue = settingValue;
            Contents = contents;
            IsNameChanged = isNameChanged;
        }

        public string UserName { get; set; }

        public string SettingName { get; set; }

        public string SettingValue { get; set; }

        public bool IsNameChanged { get; set; }
    }
}
