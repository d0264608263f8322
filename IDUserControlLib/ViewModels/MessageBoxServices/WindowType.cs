namespace IDUserControlLib.ViewModels.MessageBoxServices
{
    /// <summary>
    /// Which window a message box belongs to. AutoClose closes the box by itself; Alert_NoTitle shows
    /// no caption; the others only name the caller's window.
    /// </summary>
    public enum WindowType
    {
        Default = 0,
        DEFAULT = Default,
        Normal = Default,
        Single,
        OK,
        SINGLEBUTTON,
        MESSAGE,
        MessageBoxWindow,
        IDMessageBoxX,
        Small,
        mini,
        NON_MODAL,
        MODEL,
        PopUp,
        MAIN,
        MainWindow,
        FOR_MAIN_WINDOW,
        BriveDor,
        BackupControl,
        Backupset,
        OracleServer,
        Localization,
        Delete,
        Confirmation,
        MAPPEDDRIVECONTEXTMENU,
        Alert_NoTitle,
        AutoClose
    }
}
