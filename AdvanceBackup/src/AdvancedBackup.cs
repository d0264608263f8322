/*
 * Declares part of a backup user control: an enum naming its screens, delegate types for
 * navigation, Office 365/SharePoint checks, disk-image display and schedule launch or refresh, and
 * static strings read from the application resource dictionary. Alongside it sit plain data
 * classes: navigation and schedule arguments passed through those delegates, application details,
 * and a visibility flag event argument.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace AdvanceBackup
{
    public partial class AdvancedBackup : UserControl
    {
        #region "ENUM"

        /// <summary>
        /// Members take the default values 0 upward in declaration order, so SQLServerControl is 0
        /// and HomeScreen is 9; reordering them changes any value stored or compared as an int.
        /// </summary>
        enum ControlNames : int
        { SQLServerControl, BrickControl, OracleServerControl, HyperVControl, ExchangeServerControl, SharePointControl, SystemStateControl, VMwareControl, Office365Control, HomeScreen };
        #endregion
        #region "event handler"

        public delegate void ScreenNavigationHandler(NavigationEventArgs e);

        /// <summary>
        /// Takes no arguments and reports a yes/no answer to the caller.
        /// </summary>
        public delegate bool IsOFF365_SHAREEnabledHandler();

        /// <summary>
        /// The bool argument tells the handler whether the disk image request is for backup.
        /// </summary>
        public delegate void ShowDiskImageHandler(bool IsBackup);

        public delegate void LaunchScheduleHandler(ScheduleEventArgs e);

        public delegate void RefreshScheduleHandler();

        #endregion

        #region "Private Vars"

        /// <summary>
        /// These static fields are filled once, in declaration order, when the class is first used;
        /// each is looked up with a key identical to its own field name.
        /// </summary>
        private static string IB_ID_SQLBACKUPEXE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IB_ID_SQLBACKUPEXE");
        private static string IB_ID_SQLDBLISTEXE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IB_ID_SQLDBLISTEXE");
        private static string IB_ID_SHAREPOINTEXE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IB_ID_SHAREPOINTEXE");
        private static string IB_ID_EXCHBKP64EXE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IB_ID_EXCHBKP64EXE");
        private static string IB_ID_EXCHBKP2010EXE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IB_ID_EXCHBKP2010EXE");
        private static string IB_ID_EXCHBKP2013EXE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IB_ID_EXCHBKP2013EXE");
        private static string IB_ID_EXCHBKPEXE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IB_ID_EXCHBKPEXE");
        private static string IB_ID_EXCHBRICKEXE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IB_ID_EXCHBRICKEXE");
        private static string ELMERA_BRIVEDOR_REGEXE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ELMERA_BRIVEDOR_REGEXE");
        private static string IB_ID_SYSTEMBKPEXE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IB_ID_SYSTEMBKPEXE");


        #endregion
    }

    #region "public classes"

    /// <summary>
    /// Unlike VersionInfoArgs, this does not derive from EventArgs; it is passed directly to
    /// ScreenNavigationHandler.
    /// </summary>
    public class NavigationEventArgs
    {
        public bool FromHomeScreen { get; set; }

        public string HeaderText { get; set; }
    }

    public class AppDetails
    {
        public string AppDataPath { get; set; }

        public string ExePath { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// The backup screen whose schedule was asked for (null for none).
        /// </summary>
        public UserControl ActiveControl { get; set; }

        public UserControl SQLServer { get; set; }

        /// <summary>
        /// Set when a backup screen handed its selection over for scheduling.
        /// </summary>
        public bool IsScheduleMapped { get; set; }

        public bool IsOnline { get; set; }
    }

    /// <summary>
    /// Passed to LaunchScheduleHandler to name the backup set and whether it is a local backup.
    /// </summary>
    public class ScheduleEventArgs
    {
        public string BackupSet { get; set; }

        public bool IsLocalBackup { get; set; }
    }

    /// <summary>
    /// IsVisible is read-only, so the flag is fixed once the constructor sets it.
    /// </summary>
    public class VersionInfoArgs : EventArgs
    {
        bool isVisble;
        public VersionInfoArgs(bool isvisble)
        {
            this.isVisble = isvisble;
        }
        public bool IsVisible
        {
            get
            {
                return this.isVisble;
            }
        }
    }

    #endregion

}
