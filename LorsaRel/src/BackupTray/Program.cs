using System;
using System.Threading;
using System.Windows.Forms;

namespace BackupTray
{
    static class Program
    {
        /// <summary>Application id the tray loads its resources with (the form's constructor loads app 1).</summary>
        internal static int appId = 1;
        internal static bool bLoadResource;

        /// <summary>
        /// One tray per user: the mutex is named after the user and held until the form releases it
        /// on close. The first argument is the start option the form reads ("pref", "min", "senderr", ...).
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool createdNew;
            Mutex appMutex = new Mutex(true, "BackupTray_" + Environment.UserDomainName + "_" + Environment.UserName, out createdNew);
            if (!createdNew)
            {
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Preferences(args.Length > 0 ? args[0] : string.Empty, appMutex));
        }
    }
}
