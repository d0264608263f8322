/*
 * Holds one shared SettingsViewModelService, created lazily on the first read of Instance with
 * double-checked locking, and exposes its settingsViewModel field for other code to set and read.
 */
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.Settings;

namespace BriveDor.ViewModels.ViewModelServices
{
    /// <summary>
    /// Class : SettingsViewModelService.
    /// </summary>
    internal class SettingsViewModelService
    {
        /// <summary>
        /// Not assigned by this class, so it stays null until another caller sets it.
        /// </summary>
        public SettingsViewModel settingsViewModel;
        private static readonly object padlock = new object();

        private static SettingsViewModelService instance = null;

        /// <summary>
        /// Function Instance : Returns the instance of SettingsViewModel singleton class.
        /// </summary>
        public static SettingsViewModelService Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (padlock)
                    {
                        if (instance == null)
                        {
                            instance = new SettingsViewModelService();
                        }
                    }
                }

                return instance;
            }
        }

        public SettingsViewModelService()
        {

        }

    }
}
