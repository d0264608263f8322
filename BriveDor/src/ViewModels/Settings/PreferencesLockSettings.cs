/*
 * Holds one boolean for each preference that can be locked. Each is exposed as a property whose
 * setter stores the value and then calls the inherited RaisePropertyChanged with the property's
 * own name, so bound views can update. Load fills the flags from a string of characters read by
 * fixed position and assigns the matching properties one after another. Because Load goes through
 * the setters, it raises a notification for every flag it assigns, even when the value is
 * unchanged. Flags that Load does not assign keep their current value and change only through
 * their setters.
 */
using BriveDor.ViewModels.BaseViewModels;

namespace BriveDor.ViewModels.Settings
{
    public class PreferencesLockSettings : BaseViewModel
    {
        /// <summary>
        /// Backing fields start false, so every preference reads as unlocked until Load or a setter
        /// changes it.
        /// </summary>
        private bool isCDPLocked;
        private bool isSoftwareUpdatesAlertLocked;
        private bool isPowerOffCheckLocked;
        private bool isRetainVersionsCheckLocked;
        private bool isWakeUpCheckLocked;
        private bool isWhereToSaveBeforeRestoreLocked;
        private bool isSchBkpFailureAlertLocked;
        private bool isBatteryStopLocked;
        private bool isIgnoreProtectionErrorsLocked;
        private bool isAutoPauseCheckLocked;
        private bool isExcludeLocked;
        private bool isFailurePercLocked;
        private bool isMissingPercLocked;
        private bool isVerifyBkpSetLocked;
        private bool isUpldMultiChunksLocked;
        private bool isOpenFileBkpLocked;
        private bool isArchiveCleanupLocked;



        /// <summary>
        /// The setters do not compare against the old value, so assigning the same value still
        /// raises PropertyChanged. The name passed to RaisePropertyChanged is a string literal and
        /// is not derived from the member, so renaming a property means renaming its string too.
        /// </summary>
        public bool IsCDPLocked
        {
            get
            {
                return isCDPLocked;
            }

            set
            {
                isCDPLocked = value;
                RaisePropertyChanged("IsCDPLocked");
            }
        }
        public bool IsSoftwareUpdatesAlertLocked
        {
            get
            {
                return isSoftwareUpdatesAlertLocked;
            }

            set
            {
                isSoftwareUpdatesAlertLocked = value;
                RaisePropertyChanged("IsSoftwareUpdatesAlertLocked");
            }
        }
        public bool IsPowerOffCheckLocked
        {
            get
            {
                return isPowerOffCheckLocked;
            }

            set
            {
                isPowerOffCheckLocked = value;
                RaisePropertyChanged("IsPowerOffCheckLocked");
            }
        }
        public bool IsRetainVersionsCheckLocked
        {
            get
            {
                return isRetainVersionsCheckLocked;
            }

            set
            {
                isRetainVersionsCheckLocked = value;
                RaisePropertyChanged("IsRetainVersionsCheckLocked");
            }
        }
        public bool IsWakeUpCheckLocked
        {
            get
            {
                return isWakeUpCheckLocked;
            }

            set
            {
                isWakeUpCheckLocked = value;
                RaisePropertyChanged("IsWakeUpCheckLocked");
            }
        }
        public bool IsWhereToSaveBeforeRestoreLocked
        {
            get
            {
                return isWhereToSaveBeforeRestoreLocked;
            }

            set
            {
                isWhereToSaveBeforeRestoreLocked = value;
                RaisePropertyChanged("IsWhereToSaveBeforeRestoreLocked");
            }
        }
        public bool IsSchBkpFailureAlertLocked
        {
            get
            {
                return isSchBkpFailureAlertLocked;
            }

            set
            {
                isSchBkpFailureAlertLocked = value;
                RaisePropertyChanged("IsSchBkpFailureAlertLocked");
            }
        }
        public bool IsBatteryStopLocked
        {
            get
            {
                return isBatteryStopLocked;
            }

            set
            {
                isBatteryStopLocked = value;
                RaisePropertyChanged("IsBatteryStopLocked");
            }
        }
        public bool IsIgnoreProtectionErrorsLocked
        {
            get
            {
                return isIgnoreProtectionErrorsLocked;
            }

            set
            {
                isIgnoreProtectionErrorsLocked = value;
                RaisePropertyChanged("IsIgnoreProtectionErrorsLocked");
            }
        }
        public bool IsAutoPauseCheckLocked
        {
            get
            {
                return isAutoPauseCheckLocked;
            }

            set
            {
                isAutoPauseCheckLocked = value;
                RaisePropertyChanged("IsAutoPauseCheckLocked");
            }
        }
        public bool IsExcludeLocked
        {
            get
            {
                return isExcludeLocked;
            }

            set
            {
                isExcludeLocked = value;
                RaisePropertyChanged("IsExcludeLocked");
            }
        }
        public bool IsFailurePercLocked
        {
            get
            {
                return isFailurePercLocked;
            }

            set
            {
                isFailurePercLocked = value;
                RaisePropertyChanged("IsFailurePercLocked");
            }
        }
        public bool IsMissingPercLocked
        {
            get
            {
                return isMissingPercLocked;
            }

            set
            {
                isMissingPercLocked = value;
                RaisePropertyChanged("IsMissingPercLocked");
            }
        }
        public bool IsVerifyBkpSetLocked
        {
            get
            {
                return isVerifyBkpSetLocked;
            }

            set
            {
                isVerifyBkpSetLocked = value;
                RaisePropertyChanged("IsVerifyBkpSetLocked");
            }
        }
        public bool IsUpldMultiChunksLocked
        {
            get
            {
                return isUpldMultiChunksLocked;
            }

            set
            {
                isUpldMultiChunksLocked = value;
                RaisePropertyChanged("IsUpldMultiChunksLocked");
            }
        }

        /// <summary>
        /// This compact form behaves like the properties above: it stores the value and then
        /// notifies.
        /// </summary>
        public bool IsOpenFileBkpLocked
        {
            get { return isOpenFileBkpLocked; }
            set
            {
                isOpenFileBkpLocked = value;
                RaisePropertyChanged("IsOpenFileBkpLocked");
            }
        }
        public bool IsArchiveCleanupLocked
        {
            get { return isArchiveCleanupLocked; }
            set
            {
                isArchiveCleanupLocked = value;
                RaisePropertyChanged("IsArchiveCleanupLocked");
            }
        }

        /// <summary>
        /// Sets the flags from the lock string that remote management keeps for the account
        /// (LOCKSETTINGS: one character per lock bit, '1' = locked), at the bit positions the
        /// service checks before it writes a setting.
        /// </summary>
        public void Load(string lockBits)
        {
            // A null argument is treated as an empty string, so every flag assigned below becomes
            // false and the indexer is never reached.
            lockBits = lockBits ?? string.Empty;
            // Position i counts as locked only when the string is long enough and that character
            // is exactly '1'. Any other character, or a position past the end, means unlocked. For
            // "1010", bit(0) and bit(2) are true and bit(1) and bit(3) are false. bit(4) and above
            // are false because the length is only 4.
            System.Func<int, bool> bit = i => lockBits.Length > i && lockBits[i] == '1';
            // Positions 0 to 6 are assigned in this order, which differs from the order in which
            // the properties are declared. An edit here must follow the position, not the property
            // list.
            IsCDPLocked = bit(0);
            IsSchBkpFailureAlertLocked = bit(1);
            IsPowerOffCheckLocked = bit(2);
            IsWakeUpCheckLocked = bit(3);
            IsWhereToSaveBeforeRestoreLocked = bit(4);
            IsSoftwareUpdatesAlertLocked = bit(5);
            IsAutoPauseCheckLocked = bit(6);
            // Positions 7, 8, 10 to 28 and 31 to 33 are not read, so characters there affect no
            // flag.
            IsExcludeLocked = bit(9);
            IsMissingPercLocked = bit(29);
            IsUpldMultiChunksLocked = bit(30);
            // Index 34 is the highest position read, so the string needs at least 35 characters
            // for this flag to become true.
            IsOpenFileBkpLocked = bit(34);
        }
    }
}
