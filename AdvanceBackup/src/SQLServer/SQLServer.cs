/*
 * Holds a private enum of backup modes nested in a partial user control, plus two COM-visible
 * classes that carry backup progress and restore status, mostly as strings, to COM clients under
 * fixed ProgIds.
 */
namespace AdvanceBackup.SQLServer
{
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public partial class SQLServerControl : UserControl
    {
        private enum BackupType : int
        {
            /// <summary>
            /// None has no Description and lies outside the 0 to 2 range of real modes.
            /// </summary>
            None = -1,
            [Description("Online Backup")]
            OnlineBackup = 0,
            [Description("Local Backup")]
            LocalBackup = 1,
            [Description("Local backup and Copy")]
            Both = 2,
        }
    }

    /// <summary>
    /// With AutoDual, reordering or adding properties changes the generated interface layout that
    /// early-bound COM clients depend on.
    /// </summary>
    [ProgId("AdvancedBackup.SQLParserResponse"), ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
    public class SQLParserResponse
    {
        public string ProgressStatus { get; set; }

        public string ProgressPercentage { get; set; }

        public string TotElapsedTime { get; set; }

        public string TotTimeLeft { get; set; }

        /// <summary>
        /// The only non-string value sent to COM clients.
        /// </summary>
        public bool IsIncrementalBackup { get; set; }

        public string CompletedFiles { get; set; }

        public string RemainingFiles { get; set; }

        public string FileName { get; set; }

        public string fCumSize { get; set; }

        public string fTottrfrate { get; set; }

        public string fTrfrate { get; set; }

        public string CompletedSize { get; set; }

        public string RemainingSize { get; set; }
    }

    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), ProgId("AdvancedBackup.SQLParserResponseRestore")]
    public class SQLParserResponseRestore
    {
        public string mDmpName { get; set; }

        public string sStatus { get; set; }
    }
}
