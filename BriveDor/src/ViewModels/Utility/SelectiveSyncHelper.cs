/*
 * Keeps the set of folders excluded from selective sync, keyed by slash-wrapped paths such as
 * "/C:/Docs/". The constructor builds a Util for tracing and loads the per-user config file under
 * sAppPath, IBCOMMON and the user name, which holds appSettings-style add elements with key and
 * value attributes. A missing or empty file leaves a "©" placeholder entry.
 * WriteToSelectiveSyncXml merges the loaded entries into the caller's dictionary through
 * PopulateUnSelectedFoldersToWriteToXml, deletes the old file and writes the dictionary back,
 * turning keys back into backslash paths.
 */
using Client.Utility;
using IDComponent.AppResource;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace BriveDor.ViewModels.Utility
{
    public class SelectiveSyncHelper
    {
        IDComponent.Utility.Util objUtil;
        String IBCOMMON = String.Empty;

        /// <summary>
        /// Loaded once in the constructor. WriteToSelectiveSyncXml reads it as the previous state
        /// but does not change it.
        /// </summary>
        public Dictionary<string, string> SelectiveSyncUnselectedFolders { get; private set; }

        public SelectiveSyncHelper()
        {
            IBCOMMON = ResourceDictionary.Resources.GetResource("IBCOMMON");
            GlobalOperation objGlobalOprn = new GlobalOperation();
            objUtil = new IDComponent.Utility.Util(objGlobalOprn.sAppPath, objGlobalOprn.sEXEPath,
                               IDComponent.Utility.Util.StripSpecialChars(IDComponent.Utility.Util.GetCurrentProfilename()));


            // The property has not been assigned yet at this point, so this line just creates an
            // empty dictionary.
            SelectiveSyncUnselectedFolders = SelectiveSyncUnselectedFolders ?? new Dictionary<string, string>();

            if (File.Exists(objGlobalOprn.sAppPath + IBCOMMON + "\\" + objGlobalOprn.sUsername + "\\" + IDComponent.Utility.Util.SelectiveSyncConfigFile(objGlobalOprn.sAppPath)))
            {
                // LoadXmlToList returns null on a read error, and that falls back to an empty
                // dictionary here.
                SelectiveSyncUnselectedFolders = LoadXmlToList(objGlobalOprn.sAppPath + IBCOMMON + "\\" + objGlobalOprn.sUsername + "\\" + IDComponent.Utility.Util.SelectiveSyncConfigFile(objGlobalOprn.sAppPath)) ?? new Dictionary<string, string>();

                if (SelectiveSyncUnselectedFolders.Count == 0)
                {
                    // An existing but empty file gets the same "©" placeholder as a missing file.
                    SelectiveSyncUnselectedFolders.Add("©", "©");
                }
            }
            else
                if (!SelectiveSyncUnselectedFolders.ContainsKey("©"))
                {
                    SelectiveSyncUnselectedFolders.Add("©", "©");
                }
        }

        private Dictionary<string, string> LoadXmlToList(string fileName)
        {
            Dictionary<string, string> unselectedSyncItems = new Dictionary<string, string>();
            // XmlReader.Create sits outside the try, so a file that cannot be opened throws to the
            // caller rather than being logged.
            XmlReader reader = XmlReader.Create(fileName);
            try
            {

                while (reader.Read())
                {
                    if (reader.Name.Equals("add") && reader.NodeType == XmlNodeType.Element)
                    {
                        string key = string.Empty;
                        // A key made only of backslashes, or an empty key, is wrapped as it is.
                        // Any other key has every backslash turned into '/', so "C:\Docs" becomes
                        // "/C:/Docs/".
                        if (reader.GetAttribute("key").Trim(new char[] { '\\' }).Length == 0)
                        {
                            key = "/" + reader.GetAttribute("key") + "/";
                        }
                        else
                            key = "/" + reader.GetAttribute("key").Replace('\\', '/') + "/";

                        string value = reader.GetAttribute("value");
                        // When a key appears more than once, the first value read is kept.
                        if (!unselectedSyncItems.ContainsKey(key))
                        {
                            unselectedSyncItems.Add(key, value);
                        }
                    }
                }
                return unselectedSyncItems;
            }
            catch (Exception ex)
            {
                // Any parse error is logged and returns null, which discards the entries read so
                // far.
                objUtil.Write_UITrace("Error in SelectiveSyncBrowse.LoadXmlToList: " + ex.ToString());
                return null;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
            }
        }

        /// <summary>
        /// unselectedSyncFolders is changed in place before writing, because old entries and the
        /// "/©/" placeholder may be added to it.
        /// </summary>
        public void WriteToSelectiveSyncXml(Dictionary<string, string> unselectedSyncFolders)
        {

            GlobalOperation objGlobalOprn = new GlobalOperation();
            try
            {
                PopulateUnSelectedFoldersToWriteToXml(unselectedSyncFolders);

                if (IDComponent.Utility.Util.FileExists(objGlobalOprn.sAppPath + IBCOMMON + "\\" + objGlobalOprn.sUsername + "\\" + IDComponent.Utility.Util.SelectiveSyncConfigFile(objGlobalOprn.sAppPath)))
                {
                    // The existing file is deleted before the new document is saved to the same
                    // path.
                    IDComponent.Utility.Util.DeleteFileEx(objGlobalOprn.sAppPath + IBCOMMON + "\\" +
                                          objGlobalOprn.sUsername + "\\" + IDComponent.Utility.Util.SelectiveSyncConfigFile(objGlobalOprn.sAppPath));
                }
                XmlDocument doc = new XmlDocument();
                XmlNode xRootNode = doc.CreateElement("configuration");
                doc.AppendChild(xRootNode);

                XmlNode appSettings = doc.CreateElement("appSettings");
                xRootNode.AppendChild(appSettings);

                foreach (var obj in unselectedSyncFolders)
                {
                    XmlNode add = doc.CreateElement("add");

                    XmlAttribute key = doc.CreateAttribute("key");
                    // Reverses the key format used on load, so "/C:/Docs/" is written as
                    // "C:\Docs".
                    key.Value = obj.Key.Trim(new char[] { '/' }).Replace("/", "\\");

                    XmlAttribute valueNode = doc.CreateAttribute("value");
                    valueNode.Value = obj.Value;

                    add.Attributes.Append(key);
                    add.Attributes.Append(valueNode);

                    appSettings.AppendChild(add);
                }
                doc.Save(objGlobalOprn.sAppPath + IBCOMMON + "\\" + objGlobalOprn.sUsername + "\\" + IDComponent.Utility.Util.SelectiveSyncConfigFile(objGlobalOprn.sAppPath));


            }
            catch (Exception ex)
            {
                // Failures are only logged, and the caller gets no signal that the file was not
                // written.
                objUtil.Write_UITrace("Error in SelectiveSyncBrowse.WriteToSelectiveSyncXml: " + ex.ToString());

            }
        }

        private void PopulateUnSelectedFoldersToWriteToXml(Dictionary<string, string> unselectedSyncFolders)
        {

            // An old entry is carried over with value "2" only when its key starts with none of the
            // new keys. Because this is a prefix test, "/a/b/" is dropped when "/a/" is
            // present.
            foreach (KeyValuePair<string, string> kvp in SelectiveSyncUnselectedFolders.Except(unselectedSyncFolders))
            {
                // Except compares whole key/value pairs, so an old key whose value has changed
                // still shows up in the loop. This check skips it.
                if (!unselectedSyncFolders.ContainsKey(kvp.Key))
                {
                    bool isParentAdded = true;
                    foreach (string value in unselectedSyncFolders.Keys)
                    {
                        // The ordinal comparison makes the prefix test case-sensitive.
                        if (kvp.Key.StartsWith(value, StringComparison.Ordinal))
                        {
                            isParentAdded = false;
                            break;
                        }
                    }
                    if (isParentAdded)
                        unselectedSyncFolders.Add(kvp.Key, "2");
                }
            }
            // The placeholder is stored with slashes. On write it is trimmed to "©", and on the
            // next load it comes back as "/©/".
            if (!unselectedSyncFolders.ContainsKey("/©/"))
            {
                unselectedSyncFolders.Add("/©/", "©");
            }
        }

    }
}
