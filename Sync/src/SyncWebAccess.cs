/*
 * Opens a folder in the default browser through a one-time token link. Open gets the user's
 * password, then posts the URL-encoded credentials and folder to the token endpoint. On a SUCCESS
 * reply, it appends the returned token text to the configured browser base and launches the result
 * only if it is an absolute http or https URI. Any exception is logged and reported as false.
 */
using Sync.Properties;
using System;
using System.Diagnostics;
using System.Web;
using System.IO;

namespace Sync
{
    public class SyncWebAccess
    {
        public bool Open(string BriveDorUserName, string FolderPath, string ConfigPath)
        {
            try
            {
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION, "Username is " + BriveDorUserName + " and Path to open is " + FolderPath);
                string BriveDorPassword = EVSAPI.GetBriveDorPassword(BriveDorUserName);
                ScriptHandler scriptHandler = new ScriptHandler();
                BriveDorUserName = HttpUtility.UrlEncode(BriveDorUserName);
                BriveDorPassword = HttpUtility.UrlEncode(BriveDorPassword);
                // A path not ending in "/" is treated as a file and replaced by its parent folder
                // with forward slashes, so "a/b/c.txt" becomes "a/b".
                if (!FolderPath.EndsWith("/"))
                {
                    FolderPath = Path.GetDirectoryName(FolderPath).Replace("\\", "/");
                }
                FolderPath = HttpUtility.UrlEncode(FolderPath);
                // Every value in the form body is already URL-encoded, so separators inside the
                // folder path cannot split the fields.
                string webAccessTokendata = "uid=" + BriveDorUserName + "&pwd=" + BriveDorPassword + "&op_type=browseFolder&folderPaths=" + FolderPath + "&from=sync";
                string webAccessTokenLink = scriptHandler.CallScriptPost(Resources.GetTokenUrl, webAccessTokendata, ConfigPath);
                webAccessTokenLink = webAccessTokenLink.Trim();//cut out any extra characters
                if (!string.IsNullOrEmpty(webAccessTokenLink))
                {
                    // This is a substring test, and the "SUCCESS:" prefix is removed wherever it
                    // appears in the reply.
                    if (webAccessTokenLink.Contains("SUCCESS"))
                    {
                        string actualTokenLink = webAccessTokenLink.Replace("SUCCESS:", "");
                        string launchTarget = Resources.LaunchBrowser + actualTokenLink;
                        Uri launchUri;
                        // The scheme check keeps Process.Start from opening a local file or
                        // another protocol handler through the shell.
                        if (Uri.TryCreate(launchTarget, UriKind.Absolute, out launchUri) &&
                            (launchUri.Scheme == Uri.UriSchemeHttp || launchUri.Scheme == Uri.UriSchemeHttps))
                        {
                            Process.Start(launchUri.AbsoluteUri);
                            return true;
                        }
                        TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Web access link is not an http(s) URL: " + launchTarget);
                        return false;
                    }
                    // A non-empty reply without SUCCESS is logged verbatim and the method returns
                    // false; an empty reply returns false with no log entry.
                    TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Failure response rcvd by web access is:  " + webAccessTokenLink);
                }
                return false;
            }
            catch (Exception ex)
            {
                TraceWriter.Write(TraceWriter.TraceType.FAILURE, "Exception in SyncWebAccess open: " + ex.Message + Environment.NewLine + ex.StackTrace);
                return false;
            }
        }
    }
}
