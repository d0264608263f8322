/*
 * Copies one file to a destination, creating the destination folder and overwriting any file
 * already there. Any exception, such as a missing source or a locked target, is logged and turns
 * into false instead of propagating.
 */
using System;
using System.IO;

namespace CloudDriveUtility.Services
{
    public class FileCopyService
    {
        public bool CopyWithOverwrite(string sourcePath, string destinationPath)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                File.Copy(sourcePath, destinationPath, true);
                Log.WriteErrorLog("File copied [" + Path.GetFileName(sourcePath) + "] to [" + destinationPath + "]");
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("File copy failed [" + Path.GetFileName(sourcePath) + "][" + ex.ToString() + "]");
                return false;
            }
        }
    }
}
