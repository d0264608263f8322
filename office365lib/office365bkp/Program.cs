/*
 * Runs one mailbox backup or restore from a one-time credentials file and reports the outcome as
 * an exit code: 0 for success, 1 for any exception, 3 for a failed sign-in. Main reads and deletes
 * the credentials file, signs in through login365, and then either calls backupmailbox or Restore.
 * Restore loads the optional Metadata.txt table into Guid_restore and unpacks the zip into a
 * temporary folder. For each item it resolves the target folder, reads the item's sidecar and
 * uploads it.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Exchange.WebServices.Data;

namespace office365lib
{
    // office365bkp.exe "<credentials file>" "backup|restore": the credentials file holds, a line each,
    // for backup: administrator, password, mailbox, destination zip (as DobackupEWS writes it);
    // for restore: administrator, mailbox, password, backup zip (as Dorestore writes it).
    // A failed sign-in leaves "3" in IBCOMMON\office365Error.txt, which DobackupEWS reads.
    class Program
    {
        static int Main(string[] args)
        {
            string errorFile = office365bkp.get_iblocalpath() + "\\IBCOMMON\\office365Error.txt";
            try
            {
                office365bkp.filepath_trace = office365bkp.get_iblocalpath();
                // A leftover "3" from an earlier run would otherwise be read as this run's sign-in
                // failure.
                if (File.Exists(errorFile))
                {
                    File.Delete(errorFile);
                }

                string[] lines = File.ReadAllLines(args[0]);
                // The file is deleted before sign-in, so it is gone whether sign-in or the job
                // succeeds or fails.
                File.Delete(args[0]);
                // The comparison is case-sensitive, so "Backup" selects restore, and a missing
                // second argument selects backup.
                bool backup = args.Length < 2 || args[1] == "backup";
                string admin = lines[0];
                string mailboxName = backup ? lines[2] : lines[1];
                string password = backup ? lines[1] : lines[2];
                string zipPath = lines[3];

                ExchangeService service = null; Mailbox mailbox = null; FolderId root = null; string error = "";
                if (!office365bkp.login365(admin, mailboxName, password, ref service, ref mailbox, ref root, ref error))
                {
                    // Creates IBCOMMON in case it does not exist yet.
                    Directory.CreateDirectory(Path.GetDirectoryName(errorFile));
                    File.WriteAllText(errorFile, "3");
                    return 3;
                }

                if (backup)
                {
                    office365bkp.backupmailbox(ref service, ref root, ref mailbox, mailboxName, zipPath);
                }
                else
                {
                    Restore(service, zipPath);
                }

                return 0;
            }
            catch (Exception ex)
            {
                office365bkp.Write_trace("office365bkp failed: " + ex);
                // This also covers a missing argument or a credentials file with fewer than four
                // lines.
                return 1;
            }
        }

        // Puts every item of the backup zip back into the mailbox, each in the folder (and folder class) it came from.
        static void Restore(ExchangeService service, string zipPath)
        {
            int cut = zipPath.LastIndexOf("\\");
            // Metadata.txt sits beside the zip, so "C:\bk\mail.zip" gives "C:\bk\Metadata.txt". A
            // path with no backslash gives no metadata.
            string metadata = cut > 0 ? zipPath.Substring(0, cut) + "\\Metadata.txt" : null;
            if (metadata != null && File.Exists(metadata))
            {
                using (var stream = File.OpenRead(metadata))
                {
                    office365bkp.Guid_restore = (Hashtable)new BinaryFormatter().Deserialize(stream);
                }
            }

            // Each run gets its own folder, so runs never share extracted files.
            string temp = Path.Combine(Path.GetTempPath(), "office365restore-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var zip = Ionic.Zip.ZipFile.Read(zipPath))
                {
                    zip.ExtractAll(temp, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                    foreach (var entry in zip)
                    {
                        string name = entry.FileName.TrimEnd('/');
                        string extension = Path.GetExtension(name);
                        // Folder-class files and sidecars are only read together with the item
                        // they belong to.
                        if (entry.IsDirectory || Path.GetFileName(name) == "fldcls.txt" || extension == ".attendee" || extension == ".taskprop")
                        {
                            continue;
                        }

                        // For example, "Inbox/Sub/a.eml" gives "Inbox/Sub", and an entry at the
                        // top level gives "".
                        string folderPath = name.Contains("/") ? name.Substring(0, name.LastIndexOf('/')) : "";
                        string classFile = Path.Combine(temp, folderPath, "fldcls.txt");
                        Folder folder = null;
                        if (File.Exists(classFile))
                        {
                            office365bkp.Getfolderid(classFile, folderPath.Replace('/', '\\'), ref service, ref folder);
                        }
                        else
                        {
                            office365bkp.Getfolderid_tem(folderPath.Replace('/', '\\'), ref service, ref folder);
                        }

                        if (folder == null)
                        {
                            office365bkp.Write_trace("Restore: no folder for " + name);
                            continue;
                        }

                        // A ".task" item takes its ".taskprop" file and any other item takes
                        // ".attendee", so "Calendar/m.ics" reads "Calendar/m.attendee". With no
                        // such file, extra is "".
                        string sidecar = Path.Combine(temp, Path.ChangeExtension(name, extension == ".task" ? ".taskprop" : ".attendee"));
                        string extra = File.Exists(sidecar) ? File.ReadAllText(sidecar) : "";
                        office365bkp.uploadmailitems(ref service, ref folder, Path.Combine(temp, name), entry.FileName, extra);
                    }
                }
            }
            finally
            {
                // Only an IOException from the cleanup is ignored; any other exception from the
                // delete still propagates.
                try { Directory.Delete(temp, true); } catch (IOException) { }
            }
        }
    }
}
