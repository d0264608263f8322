/*
 * Loads the proxy settings from the Proxy section of the app's INI and the password from a
 * separate file, exposes them as bound properties, and writes them back on Save. The constructor
 * reads every value, decrypts the password and raises the static PasswordChangedEvent, so a window
 * must subscribe before it creates the view model. Save checks a manual proxy, writes the INI keys
 * and the encrypted password, then raises CloseAppEvent. Cancel only raises
 * PreferencesWindowCloseRecieved and writes nothing.
 */
using System;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.BaseViewModels;
using IDUserControlLib.ViewModels.Commands;
using ResourceDictionary = IDComponent.AppResource.ResourceDictionary;

namespace LorsaRel.ViewModels
{
    /// <summary>
    /// The proxy settings window: no proxy, auto or manual (server, port, optional user and
    /// password), kept in the "Proxy" section of the app INI as the WinForms tray keeps them.
    /// A manual proxy needs a server and a port from 1 to 65535.
    /// </summary>
    public class PreferencesViewModel : BaseViewModel
    {
        public delegate void PasswordChangedHandler(string password);
        public delegate void WindowCloseHandler();
        public delegate void CloseAppHandler(bool status);

        /// <summary>Raised with the stored password when the settings load.</summary>
        public static event PasswordChangedHandler PasswordChangedEvent;
        public event WindowCloseHandler PreferencesWindowCloseRecieved;
        public event CloseAppHandler CloseAppEvent;

        /// <summary>
        /// Both are set once in the constructor, so Save writes to the same folder and INI file the
        /// values were read from.
        /// </summary>
        private readonly string folder, ini;
        /// <summary>
        /// Holds "NoProxy", "Auto" or "Manual"; the three Is...Proxy properties are views of it.
        /// </summary>
        private string proxyType = "NoProxy";

        public PreferencesViewModel()
        {
            folder = AppPath + ResourceDictionary.Resources.GetResource("IBCOMMON") + "\\";
            ini = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            string value = string.Empty;
            ObjUtil.ReadUserProfile(folder, ini, "Proxy", "ProxyType", ref value);
            // Anything but an exact "Manual" or "Auto" becomes "NoProxy", so an empty key or a
            // lower-case "manual" opens the window with no proxy selected.
            proxyType = value == "Manual" || value == "Auto" ? value : "NoProxy";
            // Reset before each read so each key starts from empty rather than from the previous
            // key's text.
            value = string.Empty;
            ObjUtil.ReadUserProfile(folder, ini, "Proxy", "ProxyName", ref value);
            ProxyServer = value;
            value = string.Empty;
            ObjUtil.ReadUserProfile(folder, ini, "Proxy", "ProxyPort", ref value);
            ProxyPort = value;
            value = string.Empty;
            ObjUtil.ReadUserProfile(folder, ini, "Proxy", "ProxyUser", ref value);
            ProxyUserName = value;
            string password = string.Empty;
            ObjUtil.Read_File(folder, "ibpwtemptxt", ref password);
            ProxyPassWord = Util.DecryptPwd(password);
            // The window subscribes before it creates this view model, so its PasswordBox gets the stored password.
            PasswordChangedEvent?.Invoke(ProxyPassWord);
            SaveCommand = new RelayCommand(o => Save());
            CancelCommand = new RelayCommand(o => PreferencesWindowCloseRecieved?.Invoke());
        }

        /// <summary>
        /// A false set is ignored, so unchecking one radio option changes nothing. The type changes
        /// only when another option is set true, and SetType then notifies all three.
        /// </summary>
        public bool IsNoProxy { get { return proxyType == "NoProxy"; } set { if (value) SetType("NoProxy"); } }
        public bool IsAutoProxy { get { return proxyType == "Auto"; } set { if (value) SetType("Auto"); } }
        public bool IsManualProxy { get { return proxyType == "Manual"; } set { if (value) SetType("Manual"); } }

        public string ProxyServer { get; set; }
        public string ProxyPort { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyPassWord { get; set; }
        public string ErrorMessage { get; private set; } = string.Empty;

        public RelayCommand SaveCommand { get; }
        public RelayCommand CancelCommand { get; }

        private void SetType(string type)
        {
            proxyType = type;
            RaisePropertyChanged(nameof(IsNoProxy));
            RaisePropertyChanged(nameof(IsAutoProxy));
            RaisePropertyChanged(nameof(IsManualProxy));
        }

        /// <summary>Saves and closes (CloseAppEvent true); a bad manual proxy stays open with ErrorMessage set.</summary>
        internal bool Save()
        {
            int port;
            // Only a manual proxy is checked. " 8080 " passes after trimming, while "0", "70000",
            // "abc" or a blank server fail. Auto is saved with whatever server and port were
            // typed.
            if (IsManualProxy && (string.IsNullOrWhiteSpace(ProxyServer) || !int.TryParse((ProxyPort ?? "").Trim(), out port) || port < 1 || port > 65535))
            {
                ErrorMessage = IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizedMessage("MSG_INVALID_PROXY");
                RaisePropertyChanged(nameof(ErrorMessage));
                return false;
            }
            // Credentials are kept only when a proxy is used and the user name isn't blank;
            // otherwise the user key and the password file are written empty.
            bool auth = !IsNoProxy && !string.IsNullOrWhiteSpace(ProxyUserName);
            ObjUtil.WriteUserProfile(folder, ini, "Proxy", "ProxyType", proxyType);
            // With no proxy, the server and port keys are written empty, so a later load shows
            // blank fields.
            ObjUtil.WriteUserProfile(folder, ini, "Proxy", "ProxyName", IsNoProxy ? "" : (ProxyServer ?? "").Trim());
            ObjUtil.WriteUserProfile(folder, ini, "Proxy", "ProxyPort", IsNoProxy ? "" : (ProxyPort ?? "").Trim());
            ObjUtil.WriteUserProfile(folder, ini, "Proxy", "ProxyUser", auth ? ProxyUserName.Trim() : "");
            // Written after the INI keys and before CloseAppEvent, so the close is raised only
            // after everything is stored.
            ObjUtil.WriteintoUTF8file(folder, "ibpwtemptxt", auth ? Util.EncryptPwd(ProxyPassWord ?? "") : "", true);
            CloseAppEvent?.Invoke(true);
            return true;
        }
    }
}
