/*
 * Opens the modal file-version list for one file and returns the dialog's MakeCurrentStatus text.
 * It returns null when the path is not found, when a dialog for the same path is already open, or
 * when no status was set. Two static fields track the single open version dialog across all
 * instances, and a FormClosed handler clears them. An empty or null constructor argument makes
 * Show throw FilePathorUserNameorConfigPathEmptyException.
 */
using System;
using System.Windows.Forms;

namespace Sync
{
    public class ShowVersionForm
    {
        private string selectedFilePath = "";
        private string briveDorUserName = "";
        private string syncConfigFullFilePath = "";

        //Prevents multiple simultaneous version list dialogs
        private static FormFileVersionList openForm;
        /// <summary>
        /// Shared by every instance and read and written without locking, so it assumes all calls
        /// come from the UI thread.
        /// </summary>
        private static string openFilePath;

        public ShowVersionForm(string SelectedFilePath, string BriveDorUserName, string SyncConfigFullFilePath)
        {
            this.selectedFilePath = SelectedFilePath;
            this.briveDorUserName = BriveDorUserName;
            this.syncConfigFullFilePath = SyncConfigFullFilePath;
        }

        public string Show()
        {
            if (!string.IsNullOrEmpty(this.selectedFilePath) && !string.IsNullOrEmpty(this.briveDorUserName) && !string.IsNullOrEmpty(this.syncConfigFullFilePath))
            {
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "ShowVersionForm called for Path: " + this.selectedFilePath);
                FormFileVersionList formFileVersionList = new FormFileVersionList(this.briveDorUserName, this.selectedFilePath, this.syncConfigFullFilePath);
                // The form is built before the duplicate check, so its constructor work runs even
                // when the call is then blocked or the path is missing.
                if (formFileVersionList.CheckPathNotFound)
                {
                    return null;
                    
                }

                // If a version window is already open for a *different* path, close it
                if (openForm != null && !openForm.IsDisposed)
                {
                    // The path comparison ignores case, so paths that differ only in letter case
                    // count as the same file.
                    if (string.Equals(openFilePath, this.selectedFilePath, StringComparison.OrdinalIgnoreCase))
                    {
                        // Block: same path is already open
                        return null;
                    }
                    else
                    {
                        // Close previous window
                        openForm.Close();
                        openForm = null;
                        openFilePath = null;
                    }
                }

                openForm = formFileVersionList;
                openFilePath = this.selectedFilePath;
                // Clears the tracking on any kind of close, so a later call for the same path is
                // allowed again.
                formFileVersionList.FormClosed += (s, e) => { openForm = null; openFilePath = null; };

                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Displaying FormFileVersionList");
                // Blocks this call until the dialog closes; MakeCurrentStatus is read only after
                // that.
                formFileVersionList.ShowDialog();
                if (!(string.IsNullOrEmpty(formFileVersionList.MakeCurrentStatus)))
                {
                    if (formFileVersionList.MakeCurrentStatus.Length > 0)
                    {
                        TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "MakeCurrentStatus: " + formFileVersionList.MakeCurrentStatus);
                        return formFileVersionList.MakeCurrentStatus;
                    }
                    else
                        return null;
                }
                else
                    return null;
            }
            // Reached only when at least one of the three constructor values was null or empty.
            throw new FilePathorUserNameorConfigPathEmptyException("File path or BriveDor user name or SyncConfigFullFilePath is empty");
        }
    }

    public class FilePathorUserNameorConfigPathEmptyException : Exception
    {
        public FilePathorUserNameorConfigPathEmptyException(string Message)
            : base(Message)
        {
        }
    }
}
