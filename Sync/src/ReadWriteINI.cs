/*
 * Reads and writes INI values through the kernel32 private profile functions, using the text of
 * INISection and INIKey members as section and key names. If a call throws an exception that
 * IsApiMissing accepts, ManagedWrite or ManagedRead takes over; any other exception propagates.
 */
namespace Sync
{
    using System.Runtime.InteropServices;
    using System.Text;

    public partial class ReadWriteINI
    {
       
        /// <summary>
        /// Member names are used verbatim as INI names, so renaming one changes which section or
        /// key is used.
        /// </summary>
        public enum INISection
        {
           
            BriveDorSync,
            BriveDor
        }
        public enum INIKey
        {
      
            Connected,
            Paused,
            Syncfolder,
            PrivateEnc,
            ReConnected,
            UserName,
            BANDWIDTH,
            CurrentLanguage
        }

        [DllImport("kernel32", EntryPoint="WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32", EntryPoint="GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public static void IniWriteValue(INISection Section, INIKey Key, string Value, string INIPath)
        {
           
            try { WritePrivateProfileString(Section.ToString(), Key.ToString(), Value, INIPath); }
            catch (System.Exception e) when (IsApiMissing(e)) { ManagedWrite(Section.ToString(), Key.ToString(), Value, INIPath); }
        }

        /// <summary>
        /// Reads at most 255 characters, so longer values come back cut short. The empty default is
        /// returned when the key is absent.
        /// </summary>
        public static string IniReadValue(INISection Section, INIKey Key, string INIPath)
        {
            StringBuilder retVal = new StringBuilder(0xff);
            try { GetPrivateProfileString(Section.ToString(), Key.ToString(), "", retVal, 0xff, INIPath); }
            catch (System.Exception e) when (IsApiMissing(e)) { retVal.Append(ManagedRead(Section.ToString(), Key.ToString(), INIPath, 0xff)); }
            return retVal.ToString();
        }

        /// <summary>
        /// Same as the overload above, but takes the section as raw text.
        /// </summary>
        public static string IniReadValue( string Section, INIKey Key, string INIPath)
        {
            StringBuilder retVal = new StringBuilder(0xff);
            try { GetPrivateProfileString(Section, Key.ToString(), "", retVal, 0xff, INIPath); }
            catch (System.Exception e) when (IsApiMissing(e)) { retVal.Append(ManagedRead(Section, Key.ToString(), INIPath, 0xff)); }
            return retVal.ToString();
        }
    }
}
