namespace IDUserControlLib.ViewModels.MessageBoxServices
{
    /// <summary>
    /// Button chosen in a summary box. The extra button (view the log) goes by several names in the
    /// callers; they share one value.
    /// </summary>
    public enum PopupResult
    {
        None = 0,
        Ok = 1,
        ViewLog = 2,
        ViewReport = ViewLog,
        LeftButton = ViewLog,
        Custom = ViewLog
    }
}
