using IDComponent.AppResource;

namespace BriveDor.ViewModels.Utility
{
    /// <summary>
    /// Static initializers run first, so the resource-backed fields below stay empty strings until
    /// the static constructor fills them on first use of the class.
    /// </summary>
    static public class ClientConstants
    {
        public static string OPENFILEPATH = string.Empty;
        public static string IBWINSERVERINI = string.Empty;
        public static string IBWINIDRIVEINI = string.Empty;
        public static string ELMERAIDRIVE = string.Empty;
        public const string IBCOMMON = "IBCOMMON";
        public const string IBLOCAL_PATH_FILE_NAME = "IBLocalAppPath.txt";
        public const string IBLOCALSERVICE_PATH_FILE_NAME = "IBLocalService.txt";
        public static string PVTKEY = string.Empty;
        public static string SCHDATAFILE { get; internal set; } = "schedule.xml";
        /// <summary>
        /// This is looked up once, at type initialization, so a later change of UI language does
        /// not refresh this text.
        /// </summary>
        public static string NO_VERSIONS = IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString("FILTER_NO_VERSIONS");
        public static string IDREGPATH = string.Empty;
        /// <summary>
        /// A const is copied into every assembly that reads it at compile time, so changing it
        /// needs those callers rebuilt.
        /// </summary>
        public const string APPGUID = "104ed8f7-62d4-451b-bc19-fdf5b5c4fd75";

        // This variable is holding reference to ExcludeItems.json file name
        public static string EXCLUDEJSONFILE { get; internal set; } = "ExcludeItems.json";

        // Key name for default excluded items in exclude json file
        public static string DEFAULTEXCLUDEITEMSKEY { get; internal set; } = "DefaultExcludedItems";
        // Key name for user excluded items in exclude json file
        public static string USEREXCLUDEITEMSKEY { get; internal set; } = "UserExcludedItems";
        // Key name for propagated excluded items in exclude json file
        public static string PROPAGATEDEXCLUDEITEMSKEY { get; internal set; } = "PropagatedExcludedItems";
        // Key name for non editable default excluded items in exclude json file
        public static string NONEDITABLEDEFAULTEXCLUDEITEMSKEY { get; internal set; } = "NonEditableDefaultItems";
        // Key name for editable default excluded items in exclude json file
        public static string EDITABLEDEFAULTEXCLUDEITEMSKEY { get; internal set; } = "EditableDefaultItems";

        /// <summary>
        /// Runs once, before any member is first read. The values come from the application
        /// resource dictionary under these keys.
        /// </summary>
        static ClientConstants()
        {
            IBWINSERVERINI = ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
            IBWINIDRIVEINI = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            ELMERAIDRIVE = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            PVTKEY = ResourceDictionary.Resources.GetResource("PvtKeyFile");
            IDREGPATH = ResourceDictionary.Resources.GetResource("IDREGPATH");
            OPENFILEPATH = ResourceDictionary.Resources.GetResource("openfilepath");
        }
    }
}
