/*
 * Stores and reads named settings in per-user config files: one class encrypts or decrypts secret
 * keys on their way to and from a file, and a nested class keeps two selective-sync lists (a
 * server list and an unselected list) as key/value appSettings files. The logging members only
 * forward to the shared static ConfigLog state, so a change made through them affects all logging
 * in the process. The list operations open the file through ConfigurationManager and retry up to
 * 100 times, sleeping 10 ms and pumping the Windows Forms message queue between tries. A file
 * whose XML has no root element is usually deleted so that a later pass finds no broken file.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Threading;


namespace Sync{
/// <summary>
/// Static facade; all its state lives in ConfigLog or in the config files whose paths callers pass
/// in.
/// </summary>
public class UserSettingsReaderWriter{

   /// <summary>
   /// Reads and writes ConfigLog.IsEnabled directly, so it holds no value of its own and shows
   /// changes made anywhere else.
   /// </summary>
   public static bool IsConfigLoggingEnabled
   {
        get
        {
            return ConfigLog.IsEnabled;
        }
        set
        {
            ConfigLog.IsEnabled = value;
        }
    }

   /// <summary>
   /// Same effect as setting IsConfigLoggingEnabled.
   /// </summary>
   public static void SetConfigLogging(bool enableLogging)
   {
       ConfigLog.IsEnabled = enableLogging;
    }

   /// <summary>
   /// Holds the set of enabled levels as a combination that EnableConfigLogLevel edits one flag at
   /// a time.
   /// </summary>
   public static ConfigLogLevel ConfigLoggingLevels
   {
       get
       {
           return ConfigLog.EnabledLevels;
       }
       set
       {
           ConfigLog.EnabledLevels = value;
       }
    }

   public static void SetConfigLoggingLevels(ConfigLogLevel levels)
   {
       ConfigLog.EnabledLevels = levels;
    }

   /// <summary>
   /// Turns single flags on or off and keeps the others: with levels A|B enabled, disabling B
   /// leaves A, and enabling C then gives A|C.
   /// </summary>
   public static void EnableConfigLogLevel(ConfigLogLevel level, bool enable)
   {
       if (enable)
       {
           ConfigLog.EnabledLevels |= level;
       }
       else
       {
           ConfigLog.EnabledLevels &= ~level;
       }
    }


    /// <summary>
    /// Secret keys (passwords, encryption keys, proxy user id and password) are encrypted with the
    /// scheme named by Enc_type in the same file before they are written, and other keys are
    /// written as given. Enc_type is read at every call, so changing it after secrets are stored
    /// means GetConfigurationValue will decrypt them with a different type.
    /// </summary>
    public static void SetConfigurationValue(string Configurationfilepath, ConfigurationKey KeyOfConfig, string ValueofKey)
       {
         if (KeyOfConfig == ConfigurationKey.Password || KeyOfConfig == ConfigurationKey.SPassword || KeyOfConfig == ConfigurationKey.EncodedPassword
         || KeyOfConfig == ConfigurationKey.EncryptionKey || KeyOfConfig == ConfigurationKey.EncodedEncryptionKey ||
          KeyOfConfig == ConfigurationKey.UserIdforProxy || KeyOfConfig == ConfigurationKey.PasswordforProxy)
         {
             // Enc_type is not in the secret list, so this nested call returns the raw value and
             // does not recurse.
             string type = GetConfigurationValue(Configurationfilepath, ConfigurationKey.Enc_type);
             ValueofKey = EncryptionDecryption.Encrypt(ValueofKey,type);
         }
         MainReaderWriterofConfigurationFiles.Write(Configurationfilepath, KeyOfConfig.ToString(), ValueofKey);
    }

    /// <summary>
    /// Mirrors SetConfigurationValue: reads the raw string under the key's enum name and decrypts
    /// it only for the same set of secret keys, using the Enc_type stored at read time.
    /// </summary>
    public static string GetConfigurationValue(String Configurationfilepath,ConfigurationKey KeyOfConfig)
    {
        String ValueofKey = MainReaderWriterofConfigurationFiles.Read(Configurationfilepath, KeyOfConfig.ToString());
        if (KeyOfConfig == ConfigurationKey.Password || KeyOfConfig == ConfigurationKey.SPassword || KeyOfConfig == ConfigurationKey.EncodedPassword
         || KeyOfConfig == ConfigurationKey.EncryptionKey || KeyOfConfig == ConfigurationKey.EncodedEncryptionKey ||
          KeyOfConfig == ConfigurationKey.PasswordforProxy||KeyOfConfig==ConfigurationKey.UserIdforProxy)
         {
             string keytype = GetConfigurationValue(Configurationfilepath, ConfigurationKey.Enc_type);
             ValueofKey = EncryptionDecryption.Decrypt(ValueofKey, keytype);
         }
         return ValueofKey;
    }


/// <summary>
/// Nested class that gives one user's selective-sync data two file paths and reads, writes and
/// removes entries in those appSettings files.
/// </summary>
public class SelectiveSyncReaderWriter
{

    /// <summary>
    /// Path of SelSyncServer.config in the user's folder, fixed by the constructor.
    /// </summary>
    internal string XmlPathServerList;
    /// <summary>
    /// Path of the unselected list; its file name depends on UProfile_Desktop at construction time.
    /// </summary>
    internal string XmlPathUnSelectedList;

    /// <summary>
    /// The unselected file takes its name from the stored UProfile_Desktop value when that value is
    /// set, differs from the current Windows user and is not the NoFileorKey marker. For example, a
    /// stored value "X" read by another user gives UnSel_X.config, and an empty value gives
    /// UnSel_&lt;current user&gt;.config.
    /// </summary>
    public SelectiveSyncReaderWriter(string BriveDorUserName)
    {
        string ipFolder = PathEngine.GetUserIDFolderPath(BriveDorUserName);
        this.XmlPathServerList = ipFolder + "\\" + "SelSyncServer.config";
        string unselOfLast = UserSettingsReaderWriter.GetConfigurationValue(PathEngine.GetSyncConfigFullFilePath(BriveDorUserName), ConfigurationKey.UProfile_Desktop);
        if (unselOfLast.Equals(Environment.UserName) == false && !string.IsNullOrEmpty(unselOfLast) && unselOfLast.Equals(ConfigurationKey.NoFileorKey.ToString()) == false)
        {
            this.XmlPathUnSelectedList = ipFolder + "\\" + "UnSel_" + unselOfLast + ".config";
            ConfigLog.Write(TraceWriter.TraceType.INFORMATION, "[UnSel_Path] " + XmlPathUnSelectedList);
        }
        else
        {
            this.XmlPathUnSelectedList = ipFolder + "\\" + "UnSel_" + Environment.UserName + ".config";
        }
    }

    /// <summary>
    /// Writes one key in the unselected list and reports success as true and any exception as
    /// false.
    /// </summary>
    public bool SingleStatusWriteToUncheckedXMLList(string keyFilePath, string statusOfFile)
    {
        return SingleStatusWriteToUncheckedXMLListWhereAndWhat(this.XmlPathUnSelectedList, keyFilePath, statusOfFile);
    }

    public string SingleStatusReadFromUncheckedXMLList(string keyFilePath)
    {
        return SingleStatusReadFromUncheckedXMLListWhereAndWhat(this.XmlPathUnSelectedList, keyFilePath);
    }



    /// <summary>
    /// Has no catch, so exceptions from Read reach the caller, unlike the write path.
    /// </summary>
    private string SingleStatusReadFromUncheckedXMLListWhereAndWhat(string xmlPath,string keyFilePath)
    {
             return MainReaderWriterofConfigurationFiles.Read(xmlPath, keyFilePath);
    }

    private bool SingleStatusWriteToUncheckedXMLListWhereAndWhat(string xmlPath, string keyFilePath, string statusOfFile)
    {
        try
        {
             MainReaderWriterofConfigurationFiles.Write(xmlPath, keyFilePath, statusOfFile);
            return true;
        }
        catch (Exception e)
        {
            // The exception is logged and swallowed; callers see only the false result.
            ConfigLog.Write(TraceWriter.TraceType.FAILURE,"### Exception in SingleStatusWriteToUncheckedXMLListWhereAndWhat: " + e.Message+Environment.NewLine+e.StackTrace);
            return false;
        }

    }

    /// <summary>
    /// Deletes one key from the server list; a key not present is simply not removed, and the save
    /// still runs.
    /// </summary>
    public void RemoveSingleEntryFromServerXML(string pathAsKey)
    {
        string configFile = this.XmlPathServerList;
        ExeConfigurationFileMap file = new ExeConfigurationFileMap();
        file.ExeConfigFilename = configFile;
        bool x = true;
        int loopcount = 0;
        // Loops until the remove and save both succeed; every failure, such as a locked file,
        // waits 10 ms, pumps the UI message queue and tries again, at most 100 times, so a file
        // that never opens is left as it is.
        while (x && loopcount++ < 100)
        {
            try
            {
                Configuration configex = ConfigurationManager.OpenMappedExeConfiguration(file,ConfigurationUserLevel.None);
                MainReaderWriterofConfigurationFiles.EnsureUnicodeConfigMarker(configex, false);

                configex.AppSettings.Settings.Remove(pathAsKey);
                configex.Save(ConfigurationSaveMode.Modified);
                // Makes the next ConfigurationManager read of this section reload it from disk
                // instead of a cached copy.
                ConfigurationManager.RefreshSection("AppSettings");
                file = null;
            }
            catch (ConfigurationErrorsException cfg)
            {
                // A config file whose XML has no root element cannot be opened, so it is deleted
                // and the next pass works on a fresh file; the server list itself is never deleted
                // here, so for it this branch logs and returns, leaving the file as it is.
                if (cfg.Message.Contains("Root element is missing"))
                {
                    try
                    {
                        if (configFile.Contains("\\SelSyncServer.config")==false)
                        {
                            File.Delete(configFile);
                            ConfigLog.Write(TraceWriter.TraceType.INFORMATION, "### Root element is missing exception in RemoveSingleEntryFromServerXML.Path is : " + configFile);
                        }
                        else
                        {
                            ConfigLog.Write(TraceWriter.TraceType.FAILURE, "### Root element is missing in RemoveSingleEntryFromServerXML, entry not removed. Path is : " + configFile);
                            return;
                        }
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(10); 
                        Application.DoEvents();
                        continue;
                    }
                }
                Thread.Sleep(10); 
                Application.DoEvents();
                continue;
            }
            catch (Exception)
            {
                Thread.Sleep(10); 
                Application.DoEvents();
                continue;
            }
            x = false;
        }
    }

    /// <summary>
    /// Same retry loop as RemoveSingleEntryFromServerXML, applied to the unselected list.
    /// </summary>
    public void RemoveSingleEntryFromUncheckedXML(string pathAsKey)
    {
        string configFile = this.XmlPathUnSelectedList;
        ExeConfigurationFileMap file = new ExeConfigurationFileMap();
        file.ExeConfigFilename = configFile;
        bool x = true;
        int loopcount = 0;
        while (x && loopcount++ < 100)
        {
            try
            {
                Configuration configex = ConfigurationManager.OpenMappedExeConfiguration(file,ConfigurationUserLevel.None);
                MainReaderWriterofConfigurationFiles.EnsureUnicodeConfigMarker(configex, false);

                configex.AppSettings.Settings.Remove(pathAsKey);
                configex.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("AppSettings");
                file = null;
            }
            catch (ConfigurationErrorsException cfg)
            {
                // Here a file with no root element is deleted when the path does not contain the
                // tested name, and there is no early return, so the loop goes on with its retries.
                if (cfg.Message.Contains("Root element is missing"))
                {
                    try
                    {
                        if (configFile.Contains("\\UnSel+" + Environment.UserName + ".config")==false)
                        {
                            File.Delete(configFile);
                            ConfigLog.Write(TraceWriter.TraceType.INFORMATION, "### Root element is missing exception in RemoveSingleEntryFromUncheckedXML.Path is : " + configFile);
                        }
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(10); 
                        Application.DoEvents();
                        continue;
                    }
                }
                Thread.Sleep(10); 
                Application.DoEvents();
                continue;
            }
            catch (Exception)
            {
                Thread.Sleep(10); 
                Application.DoEvents();
                continue;
            }
            x = false;
        }
    }

    /// <summary>
    /// Returns null when the unselected file is absent or unreadable, so callers must test for null
    /// before enumerating.
    /// </summary>
    public SortedDictionary<string, string> GetUncheckedFullList()
    {
        return SelectiveSyncReaderWriter.FullListWhereAndWhat(this.XmlPathUnSelectedList);
    }

    /// <summary>
    /// Same as GetUncheckedFullList for the server file.
    /// </summary>
    public SortedDictionary<string, string> GetServerFullList()
    {
        return SelectiveSyncReaderWriter.FullListWhereAndWhat(this.XmlPathServerList);
    }

    public void UnSelectedWrite(SortedDictionary<string, string> unSelected)
    {
        UnCheckedWriteWhereAndWhat(unSelected);
    }

    public void SelectiveSyncServerWrite(SortedDictionary<string, string> ServerDict)
    {
        SelectiveSyncServerWriteWhereAndWhat(ServerDict);
    }


    /// <summary>
    /// Replaces the whole file: the old one is deleted and the dictionary written anew. File.Delete
    /// does not throw for a file that does not exist, so a first write works; if deleting fails,
    /// the old file is left untouched and nothing is written.
    /// </summary>
    private void UnCheckedWriteWhereAndWhat(SortedDictionary<string, string> unSelected)
    {
        String xmlPath = this.XmlPathUnSelectedList;
        try
        {
            File.Delete(xmlPath);
        }
        catch (Exception delEx)
        {
            ConfigLog.Write(TraceWriter.TraceType.FAILURE,"UnselectedList Xml file failed to delete: " + delEx.Message + Environment.NewLine + delEx.StackTrace);
            return;
        }
        MainReaderWriterofConfigurationFiles reader2 = new MainReaderWriterofConfigurationFiles();
        reader2.WriteDictionary(xmlPath, unSelected);
    }

    /// <summary>
    /// Same delete-then-rewrite scheme as UnCheckedWriteWhereAndWhat, for the server file.
    /// </summary>
    private void SelectiveSyncServerWriteWhereAndWhat(SortedDictionary<string, string> ServerDict)
    {
        String xmlPath = this.XmlPathServerList;
        try
        {
            File.Delete(xmlPath);
        }
        catch (Exception delEx)
        {
            ConfigLog.Write(TraceWriter.TraceType.FAILURE,"UnselectedList Xml file failed to delete: " + delEx.Message+Environment.NewLine+delEx.StackTrace);
            return;
        }
        MainReaderWriterofConfigurationFiles reader2 = new MainReaderWriterofConfigurationFiles();
        reader2.WriteDictionary(xmlPath, ServerDict);
    }

    /// <summary>
    /// Returns every appSettings entry except the "©" key, sorted by ordinal comparison. Returns
    /// null when the file does not exist or can't be read in 100 tries; a file with no settings
    /// gives an empty dictionary.
    /// </summary>
    private static SortedDictionary<string, string> FullListWhereAndWhat(string Configurationfilepath)
    {
        ExeConfigurationFileMap file = new ExeConfigurationFileMap();
        file.ExeConfigFilename = Configurationfilepath;
        SortedDictionary<string, string> dictionaryNameOfFile = null;
        bool x = true;
        int loopcount = 0;
        while (x && loopcount++ < 100)
        {
            try
            {
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(file,ConfigurationUserLevel.None);
                MainReaderWriterofConfigurationFiles.EnsureUnicodeConfigMarker(config, false);
                // A missing file gives null at once, with no retry.
                if (config.HasFile == false)
                {
                    return null;
                }
                // Ordinal order sorts by character code, so "B" comes before "a" and the order
                // does not depend on culture.
                dictionaryNameOfFile = new SortedDictionary<string, string>(StringComparer.Ordinal);

                for (long i = 0; i <= config.AppSettings.Settings.AllKeys.LongLength - 1; i++)
                {
                    if (config.AppSettings.Settings.AllKeys[i] != "©")
                    {
                        string keyName = config.AppSettings.Settings.AllKeys[i];
                        dictionaryNameOfFile.Add(keyName, config.AppSettings.Settings[keyName].Value);
                    }
                }
            }
            catch (ConfigurationErrorsException cfg)
            {
               ConfigLog.Write(TraceWriter.TraceType.FAILURE,"FullListWhereAndWhat(1) : " + cfg.Message+Environment.NewLine+cfg.StackTrace);
                // After the delete, the next pass opens a path with no file, finds HasFile false
                // and returns null.
                if (cfg.Message.Contains("Root element is missing"))
                {
                    try
                    {
                        File.Delete(Configurationfilepath);
                    }
                    catch (Exception ex)
                    {
                        ConfigLog.Write(TraceWriter.TraceType.FAILURE,"FullListWhereAndWhat(2) : " + ex.Message+Environment.NewLine+ex.StackTrace);
                        // Resetting to null before each retry means that if all 100 tries fail,
                        // the method returns null and not a list left half filled by a failed
                        // pass.
                        dictionaryNameOfFile = null;
                        Thread.Sleep(10); 
                        Application.DoEvents();
                        continue;
                    }
                }
                dictionaryNameOfFile = null;
                Thread.Sleep(10); 
                Application.DoEvents();
                continue;
            }
            catch (Exception ex)
            {
                ConfigLog.Write(TraceWriter.TraceType.FAILURE,"FullListWhereAndWhat(3) : " + ex.Message+Environment.NewLine+ex.StackTrace);
                dictionaryNameOfFile = null;
                Thread.Sleep(10); 
                Application.DoEvents();
                continue;
            }
            x = false;
        }
        return dictionaryNameOfFile;
    }

}

}
}
