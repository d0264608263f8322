namespace BriveDor.ViewModels.ViewModelServices
{
    #region Using
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using IDComponent.Utility;
    using BriveDor.ViewModels.Utility;
    #endregion Using

    /// <summary>
    /// The account's device list shared by the AI assistants' restore screens, which all ask at the
    /// same moments (login, bucket creation, a finished backup): one listing serves them. A listing
    /// is reused for the same user while it runs and for a short while after it started; a forced
    /// refresh, another user or a failed listing loads again. Each caller gets its own copies of
    /// the devices, since a screen renames and reorders its list.
    /// </summary>
    internal class DeviceListCacheService
    {
        private static readonly TimeSpan ReuseFor = TimeSpan.FromSeconds(30);

        public static DeviceListCacheService Instance { get; } = new DeviceListCacheService();

        private readonly object sync = new object();
        private Task<ObservableCollection<ComboBoxItemDeviceID>> listing;
        private string listingUser;
        private DateTime listingStarted;

        public async Task<ObservableCollection<ComboBoxItemDeviceID>> GetDeviceListAsync(Func<Task<ObservableCollection<ComboBoxItemDeviceID>>> loadDeviceList, bool forceRefresh = false)
        {
            Task<ObservableCollection<ComboBoxItemDeviceID>> task;
            lock (sync)
            {
                bool failed = listing != null && (listing.IsFaulted || listing.IsCanceled
                    || (listing.Status == TaskStatus.RanToCompletion && listing.Result == null));
                if (listing == null || forceRefresh || failed || listingUser != CurrentUserData.Username
                    || DateTime.UtcNow - listingStarted >= ReuseFor)
                {
                    listing = loadDeviceList();
                    listingUser = CurrentUserData.Username;
                    listingStarted = DateTime.UtcNow;
                }
                task = listing;
            }
            ObservableCollection<ComboBoxItemDeviceID> devices = await task;
            return new ObservableCollection<ComboBoxItemDeviceID>((devices ?? new ObservableCollection<ComboBoxItemDeviceID>()).Select(d => d.Copy()));
        }
    }
}
