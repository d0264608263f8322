/*
 * Downloads a URL to a file in the background and raises DownloadCompleted once per call with the
 * result. If setting up or starting the transfer throws, the client is disposed and the event
 * fires at once with false on the calling thread. Otherwise OnDownloadFileCompleted runs when the
 * transfer ends and disposes the client. It counts a success only with no error, no cancellation
 * and the file present, and deletes a partial file before reporting a failure.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace CloudDriveUtility.Services
{
    public class FileDownloader
    {
        public event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;

        public void Download(Uri url, string destinationPath)
        {
            var client = new WebClient();
            // Each call gets its own WebClient, and the lambda captures it with the URL and path,
            // so the handler cleans up this download only.
            client.DownloadFileCompleted += (sender, e) => OnDownloadFileCompleted(client, url, destinationPath, e);

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                Log.WriteErrorLog("Download started [" + url + "] to [" + destinationPath + "]");
                client.DownloadFileAsync(url, destinationPath);
            }
            catch (Exception ex)
            {
                client.Dispose();
                Log.WriteErrorLog("Download failed [" + url + "][" + ex.ToString() + "]");
                DownloadCompleted?.Invoke(this, new DownloadCompletedEventArgs(false));
            }
        }

        private void OnDownloadFileCompleted(WebClient client, Uri url, string destinationPath, AsyncCompletedEventArgs e)
        {
            client.Dispose();
            var succeeded = e.Error == null && !e.Cancelled && File.Exists(destinationPath);

            if (succeeded)
            {
                Log.WriteErrorLog("Download completed [" + url + "]");
            }
            else
            {
                Log.WriteErrorLog("Download failed [" + url + "][" + (e.Error != null ? e.Error.ToString() : "cancelled") + "]");
                TryDelete(destinationPath);
            }

            DownloadCompleted?.Invoke(this, new DownloadCompletedEventArgs(succeeded));
        }

        private static void TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Partial download cleanup failed [" + path + "][" + ex.Message + "]");
            }
        }
    }
}
