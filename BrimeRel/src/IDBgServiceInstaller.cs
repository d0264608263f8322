/*
 * Registers this assembly's executable as a Windows service when run by an installer tool, which
 * finds the class through the RunInstaller attribute. The constructor reads the service name and
 * display name from the resource dictionary, sets up a LocalSystem process installer and an
 * automatically starting service installer, and subscribes to Committed so the service starts
 * right after installation commits.
 */
namespace BrimeRel
{
    using IDComponent.AppResource;
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.ServiceProcess;

    [RunInstaller(true)]
    public class IDBgServiceInstaller : Installer
    {
        private string SERVICE_DISPLAYNAME = string.Empty;
        private string SERVICE_NAME = string.Empty;
        private IContainer components = null;

        public IDBgServiceInstaller()
        {
            // Resources have to be loaded before the two names below are read, since both
            // installers use those names.
            ResourceDictionary.Resources.LoadResources(1);
            this.SERVICE_NAME = ResourceDictionary.Resources.GetResource("ServiceName");
            this.SERVICE_DISPLAYNAME = ResourceDictionary.Resources.GetResource("ServiceDisplayName");
            this.InitializeComponent();
            ServiceProcessInstaller installer = new ServiceProcessInstaller();
            ServiceInstaller installer2 = new ServiceInstaller();
            installer.Account = ServiceAccount.LocalSystem;
            installer2.DisplayName = this.SERVICE_DISPLAYNAME;
            installer2.StartType = ServiceStartMode.Automatic;
            installer2.ServiceName = this.SERVICE_NAME;
            // Clearing first leaves exactly the two installers added here in the collection.
            base.Installers.Clear();
            base.Installers.Add(installer);
            base.Installers.Add(installer2);
            base.Committed += new InstallEventHandler(this.ServiceInstaller_Committed);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
        }

        private void ServiceInstaller_Committed(object sender, InstallEventArgs e)
        {
            // Uses the same name given to the service installer, so it refers to the service just
            // installed.
            ServiceController controller = new ServiceController(this.SERVICE_NAME);
            controller.Start();
        }

    }

}
