/*
 * Event data for FileDownloader.DownloadCompleted; Succeeded is false for any failed, cancelled or
 * unstarted download.
 */
using System;

namespace CloudDriveUtility.Services
{
    public class DownloadCompletedEventArgs : EventArgs
    {
        public bool Succeeded { get; }

        public DownloadCompletedEventArgs(bool succeeded)
        {
            Succeeded = succeeded;
        }
    }
}
