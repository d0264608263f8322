/*
 * Lists the contents of a remote folder by running a bundled command-line utility and returning
 * its XML output. GetFolderList reads the user id and password from the per-user sync config and
 * confirms the login through EVSAPI.GetSyncAccountInfo. From the login reply it takes the dedup
 * flag, which picks one of two utility executables, and the server host name. The password and
 * encryption key are each encoded by GetEncodedString, which runs that same executable, and
 * GetFolderListCommand then assembles the arguments, including a proxy string from
 * MakeProxyString. The listing run is attempted up to MAX_RETRIES times, and the final output or
 * an error string is returned.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.Remoting.Contexts;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml;

namespace Sync
{
    public class FolderListExplorer
    {
        /// <summary>
        /// Relative to the application path; chosen when the login reply marks the account as
        /// dedup, otherwise EVS_SUTIL_EXE is used.
        /// </summary>
        private const string EVS_SDUTIL_EXE = "cmd_sdutil\\idevsutil.exe";
        private const string EVS_SUTIL_EXE = "cmd_sutil\\idevsutil.exe";
        /// <summary>
        /// Total number of attempts rather than extra retries: the loop runs the utility at most
        /// twice.
        /// </summary>
        private const int MAX_RETRIES = 2;
        /// <summary>
        /// Milliseconds to sleep before the next attempt when no network is available.
        /// </summary>
        private const int SHORT_WAIT = 2000;

        /// <summary>
        /// Returns the utility's stdout, an "Error : ..." string or exception text, which callers
        /// can tell apart only by content. Failures before the retry loop, such as a login reply
        /// that is not XML, are not caught here and propagate to the caller.
        /// </summary>
        public static string GetFolderList(string sBriveDorUserName, string sFilePath)
        {
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                "FolderListExplorer::GetFolderList - Started.");
            String evsOutput = string.Empty;
            string sConfigFilePath = PathEngine.GetSyncConfigFullFilePath(sBriveDorUserName);
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION, $"Config file path: {sConfigFilePath}");
            String sDedupAcc = "False";
            String sServerDNS = string.Empty;
            String username = UserSettingsReaderWriter.GetConfigurationValue(sConfigFilePath, ConfigurationKey.SUserId);
            String password = UserSettingsReaderWriter.GetConfigurationValue(sConfigFilePath,ConfigurationKey.SPassword);
            String userData= EVSAPI.GetSyncAccountInfo(username,password, sConfigFilePath);
            TraceWriter.Write(TraceWriter.TraceType.FAILURE,
               "FolderListExplorer::GetFolderList : Response : "+userData);
            XmlDocument doc = new XmlDocument();
            // Load Response as XML
            doc.LoadXml(userData);
            // get the login node
            XmlNode loginNode = doc.SelectSingleNode("//login");
            // Anything other than a login element whose message attribute is exactly "SUCCESS"
            // (case-sensitive) stops here, before any process is started.
            if (loginNode == null || loginNode.Attributes["message"] == null || loginNode.Attributes["message"].Value != "SUCCESS" )
            {
                evsOutput = "Error : Invalid login Details";
                TraceWriter.Write(TraceWriter.TraceType.FAILURE,
                    "FolderListExplorer::GetFolderList : Error : Invalid CLU Path");
                return evsOutput;
            }
            XmlAttribute dedupAcc = loginNode.Attributes["dedup"];
            if (dedupAcc!=null)
            {
                // Only "on", in any letter case, counts as dedup; any other value, or a missing
                // attribute, leaves "False".
                sDedupAcc = dedupAcc.Value.Equals("on", StringComparison.OrdinalIgnoreCase)
                ? "True"
                : "False";
            }
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                        "DedupAccount: " + sDedupAcc);

            XmlAttribute serverDns = loginNode.Attributes["evssrvr"];
            if (serverDns == null)
            {   XmlAttribute evssrvr = loginNode.Attributes["evssrvr"];
                if (evssrvr == null)
                {
                    evsOutput = "Error : Invalid ServerDNS";
                    TraceWriter.Write(TraceWriter.TraceType.FAILURE,
                        "FolderListExplorer::GetFolderList : Error : Invalid ServerDNS");
                    return evsOutput;
                }
                sServerDNS = evssrvr.Value;
            }
            // The host taken from the evssrvr attribute is placed after the @ in the listing
            // command.
            sServerDNS = serverDns.Value;
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                        "sServerDNS: " + sServerDNS);

            // --- Normalize folder path ---
            if (string.IsNullOrWhiteSpace(sFilePath) || sFilePath == "/")
            {
                sFilePath = "elmera/"; // default folder
            }
            else if (!sFilePath.StartsWith("elmera/", StringComparison.OrdinalIgnoreCase))
            {
                // Examples: "docs/a" becomes "elmera/docs/a" and "/docs" becomes "elmera/docs";
                // "ELMERA/x" never reaches this branch because the prefix test ignores case, so it
                // keeps its casing.
                sFilePath = "elmera/" + sFilePath.TrimStart('/'); // prepend container if missing
            }

            TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                $"Normalized sFilePath: {sFilePath}");
            string sAppPath = PathEngine.GetApplicationPath();
            if (sAppPath != null)
            {
                // Trimming and then adding one separator leaves exactly one before the relative
                // exe name, so "C:\App\" and "C:\App" both become "C:\App\".
                string sAppPath1 = sAppPath.TrimEnd(Path.DirectorySeparatorChar);
                char sSepIndex = Path.DirectorySeparatorChar;
                 sAppPath = sAppPath1 + sSepIndex;
            }
            else
            {
                sAppPath = string.Empty;
                evsOutput = "Error : Invalid CLU Path";
                TraceWriter.Write(TraceWriter.TraceType.FAILURE,
                    $"FolderListExplorer::GetFolderList : Error : Invalid CLU Path ");
                return evsOutput;
            }

            var EVS_EXE_Path = sAppPath + (sDedupAcc == "True"
                ? EVS_SDUTIL_EXE
                : EVS_SUTIL_EXE);

            TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                $"Using exe path: {EVS_EXE_Path}");

            // Each GetEncodedString call starts its own process, so the utility runs twice before
            // the listing itself. An empty string comes back if encoding fails, and the command is
            // still built with it.
            var sEncodedPassword = GetEncodedString(sConfigFilePath, password, EVS_EXE_Path);
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                "Using sEncodedPassword.");

            string Key = UserSettingsReaderWriter.GetConfigurationValue(sConfigFilePath,
                      ConfigurationKey.EncryptionKey);

            string sEncodedEncryptionKey = GetEncodedString(sConfigFilePath, Key, EVS_EXE_Path);
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                "Using sEncodedEncryptionKey.");

            string evsCommand = GetFolderListCommand(sConfigFilePath, sFilePath, sServerDNS,
                sEncodedPassword, sEncodedEncryptionKey);

            TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                "Generated EVS Command.");

            int retries = 0;

            try
            {
                // The loop ends on exit code 0, after MAX_RETRIES unsuccessful attempts, or on an
                // exception, which stops all further attempts.
                while (retries < MAX_RETRIES)
                {
                    TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                        $"Starting EVS process. Attempt: {retries + 1}");

                    using (Process process = new Process())
                    {
                        process.StartInfo = new ProcessStartInfo
                        {
                            FileName = EVS_EXE_Path,
                            Arguments = evsCommand,
                            UseShellExecute = false,
                            CreateNoWindow = true,
                            RedirectStandardError = true,
                            RedirectStandardOutput = true,
                            StandardOutputEncoding = Encoding.UTF8,
                            StandardErrorEncoding = Encoding.UTF8
                        };

                        // A new handler on each attempt logs stderr lines; it fires only once
                        // BeginErrorReadLine is called after Start, and reading stderr keeps a
                        // full pipe from stalling the child.
                        process.ErrorDataReceived += HandleProcessError();

                        // Start the process
                        process.Start();
                        process.BeginErrorReadLine();
                        StringBuilder outputBuilder = new StringBuilder();
                        char[] buffer = new char[4096];
                        // Read output as it live 
                        while (!process.HasExited)
                        {
                            // ReadBlock waits until the 4096-character buffer is full or the
                            // stream ends, so output is gathered in chunks of that size while the
                            // process runs.
                            int read = process.StandardOutput.ReadBlock(buffer, 0, buffer.Length);
                            if (read > 0)
                            {
                                string chunk = new string(buffer, 0, read);
                                // The banner text is removed only within each chunk, and the
                                // output read after exit below is appended without this
                                // replacement.
                                outputBuilder.Append(chunk.Replace("connection established", ""));
                            }

                            process.Refresh();
                        }

                        // Read remaining output
                        evsOutput = outputBuilder.Append(process.StandardOutput.ReadToEnd()).ToString();
                        TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                            $"EVS Process Exit Code: {process.ExitCode}");

                        // The exit code is the only success test; the output text is not
                        // inspected.
                        if (process.ExitCode == 0)
                        {
                            TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                                "EVS process executed successfully.");
                            break;
                        }

                        // With no network, the output is discarded and the attempt counts after a
                        // 2000 ms wait. Otherwise the output of a failed run is kept, so if both
                        // attempts fail with a network present, the last run's stdout is returned.
                        if (!NetworkInterface.GetIsNetworkAvailable())
                        {
                            Thread.Sleep(SHORT_WAIT);
                            evsOutput = string.Empty;
                            retries++;
                            continue;
                        }

                        TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                            $"EVS process failed. Retrying ({retries + 1}/{MAX_RETRIES})...");

                        retries++;
                    }
                }
            }
            catch (OutOfMemoryException)
            {
                // The literal "OutOfMemoryException" is returned in place of any partial output.
                evsOutput = "OutOfMemoryException";
                TraceWriter.Write(TraceWriter.TraceType.FAILURE,
                    $"FolderListExplorer::GetFolderList : OutOfMemoryException occurred.");
            }
            catch (Exception e)
            {
                evsOutput = e.ToString();
                TraceWriter.Write(TraceWriter.TraceType.FAILURE,
                    $"FolderListExplorer::GetFolderList : Exception - {e}");
            }

            TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                $"FolderListExplorer::GetFolderList : Final evsOutput Sent");

            return evsOutput;
        }
        /// <summary>
        /// Builds the stderr handler; null or empty lines are skipped, including the null that
        /// signals the stream has closed.
        /// </summary>
        private static DataReceivedEventHandler HandleProcessError()
        {
            return (sender, e) =>
            {
                if (!string.IsNullOrEmpty(e.Data))
                {
                    TraceWriter.Write(TraceWriter.TraceType.FAILURE,
                        "HandleProcessError : " + e.Data);
                }
            };
        }
        /// <summary>
        /// Collects every self-closing item tag found in input and joins them with newlines, so two
        /// tags on one line come back as two lines; returns empty for blank input or when nothing
        /// matches.
        /// </summary>
        private static string ExtractItemLines(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return string.Empty;

            string pattern = @"<item[^>]+/>";

            MatchCollection matches = Regex.Matches(input, pattern);

            if (matches.Count == 0)
                return string.Empty;

            return string.Join("\n", matches.Cast<Match>().Select(m => m.Value));
        }
        private static string GetFolderListCommand(string Configurationfilepath, string sFilePath, string sServer, string sPassword, string sEncryptionKey)
        {

            if (string.IsNullOrWhiteSpace(sFilePath))
                sFilePath = "elmera/";
            string sCommand = string.Empty;
            string sUserName = UserSettingsReaderWriter.GetConfigurationValue(Configurationfilepath, ConfigurationKey.SUserId);
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                $"Retrieved UserName: {sUserName}");
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                $"Retrieved Sync Server DNS: {sServer}");
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                "Retrieved Encoded Password.");
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                "Retrieved Encoded Encryption Key.");

            string sProxy = MakeProxyString(Configurationfilepath);
            TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                "Generated Proxy String.");

            string sPort = UserSettingsReaderWriter.GetConfigurationValue(Configurationfilepath, ConfigurationKey.EVSPort);
            // The code treats "NoFileorKey" as a missing setting and falls back to port 443.
            if (sPort == "NoFileorKey")
            {
                sPort = "443";
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                    "EVSPort not found, defaulting to 443.");
            }
            else
            {
                TraceWriter.Write(TraceWriter.TraceType.INFORMATION,
                    $"Retrieved EVS Port: {sPort}");
            }
            // An OS version of 6.2 or higher gets the extra --acl option; older versions get the
            // same command without it.
            var Win7Version = new Version("6.2");

            if (System.Environment.OSVersion.Version >= Win7Version)
            {
                sCommand =
                string.Format("--acl --xml-output --encode --auth-list --folder --proxy={5} --port={6} --pvt-key=\"{0}\" --password-file=\"{1}\" \"{2}\"@{3}::\"{4}\"",
                sEncryptionKey,
                sPassword,
                sUserName,
                sServer,
                sFilePath,
                sProxy,
                sPort);
            }
            else
            {
                sCommand =
                string.Format("--xml-output --encode --auth-list --folder --proxy={5} --port={6} --pvt-key=\"{0}\" --password-file=\"{1}\" \"{2}\"@{3}::\"{4}\"",
                sEncryptionKey,
                sPassword,
                sUserName,
                sServer,
                sFilePath,
                sProxy,
                sPort);
            }
            return sCommand;
        }
        /// <summary>
        /// Returns "user:pass@server:port" when either credential is set and "server:port" when
        /// neither is. It returns empty when the mode is neither Manual nor AutoDetect, or when the
        /// server or port is missing.
        /// </summary>
        private static string MakeProxyString(string SyncConfigPath)
        {
            // Proxy
            string sproxySettings = UserSettingsReaderWriter.GetConfigurationValue(SyncConfigPath, ConfigurationKey.ProxySettings);
            if (!sproxySettings.Equals("Manual", StringComparison.OrdinalIgnoreCase) &&
                !sproxySettings.Equals("AutoDetect", StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }

            String sProxyserver = UserSettingsReaderWriter.GetConfigurationValue(SyncConfigPath, ConfigurationKey.ProxyServer);
            String sProxyport = UserSettingsReaderWriter.GetConfigurationValue(SyncConfigPath, ConfigurationKey.ProxyPort);
            String sProxyuserId = UserSettingsReaderWriter.GetConfigurationValue(SyncConfigPath, ConfigurationKey.UserIdforProxy);
            String sProxypassword = UserSettingsReaderWriter.GetConfigurationValue(SyncConfigPath, ConfigurationKey.PasswordforProxy);


            if (sProxyserver == "NoFileorKey" || sProxyport == "NoFileorKey")
                return string.Empty;


            sProxyuserId = (sProxyuserId == "NoFileorKey") ? string.Empty : sProxyuserId;
            sProxypassword = (sProxypassword == "NoFileorKey") ? string.Empty : sProxypassword;
            // One credential on its own still produces the full form, so user "u" with no password
            // gives "u:@host:port".
            if (!String.IsNullOrEmpty(sProxyuserId) || !String.IsNullOrEmpty(sProxypassword))
            {
                return
                string.Format("{0}:{1}@{2}:{3}",
                sProxyuserId,
                sProxypassword,
                sProxyserver,
                sProxyport);
            }
            else
            {
                return
                string.Format("{0}:{1}",
                sProxyserver,
                sProxyport);
            }

        }
        /// <summary>
        /// Writes --string-encode= followed by the prefix and EVSAPI.EncryptString(strValue) to a
        /// temp file, then runs the utility with --utf8-cmd pointing at that file, so only the file
        /// path appears on the command line. The result is the utility's stdout with the "Encoded
        /// string=" label removed.
        /// </summary>
        internal static string GetEncodedString(string sConfigurationfilepath, string strValue, string sEVSCLUPath)
        {
            String strToEncode = "<ENCODE_PREFIX>" + EVSAPI.EncryptString(strValue);
            string sEncodedValue = string.Empty;
            //--string-encode=<password> idevsutil.exe
            String arguments = string.Format("--string-encode={0}", strToEncode);
            string sFilePath = Path.GetTempPath(); // Default Path
            DateTime now = DateTime.Now;
            // The name is Arg followed by the local year, month, day, hour, minute, second and
            // millisecond with zero padding, giving 17 digits after Arg.
            string fullPath = Path.Combine(
            sFilePath,
            string.Format(
            "Arg{0}{1}{2}{3}{4}{5}{6}",
            now.Year,
            now.Month.ToString("D2"),
            now.Day.ToString("D2"),
            now.Hour.ToString("D2"),
            now.Minute.ToString("D2"),
            now.Second.ToString("D2"),
            now.Millisecond.ToString("D3")
            ));
            try
            {
                File.WriteAllText(fullPath, arguments, Encoding.UTF8);
                Process process = new Process();
                process.StartInfo.FileName = sEVSCLUPath;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.StandardOutputEncoding = Encoding.UTF8;
                process.StartInfo.StandardErrorEncoding = Encoding.UTF8;

                process.StartInfo.Arguments = string.Format("--utf8-cmd=\"{0}\"",fullPath);
                StringBuilder outBuilder = new StringBuilder();

                process.ErrorDataReceived += (sender, e) =>
                {
                };
                process.Start();

                // Start async reading of error stream to prevent deadlock
                process.BeginErrorReadLine();

                while (!process.HasExited)
                {
                    Thread.Sleep(100);
                    // ReadToEnd blocks until stdout closes, so the first pass normally collects
                    // everything and the final read adds little; each piece is trimmed before it
                    // is appended.
                    outBuilder.Append(process.StandardOutput.ReadToEnd().Trim());
                    process.Refresh();
                }
                outBuilder.Append(process.StandardOutput.ReadToEnd().Trim());

				process.Close();
                process.Dispose();

               
                // sEncodedValue is assigned only here, so any exception earlier in the try leaves
                // the method returning an empty string.
                sEncodedValue = outBuilder.ToString().Replace("Encoded string=", "");
            }
            catch (Exception)
            {
            }
            finally
            {
                // Each try first waits 200 ms. A successful delete ends the loop, while a missing
                // file or a failed delete moves on, giving up to five waits, about one second in
                // total.
                for (int i = 0; i < 5; i++)
                {
                    System.Threading.Thread.Sleep(200);
                    try
                    {
                        if (File.Exists(fullPath))
                        {
                            File.Delete(fullPath);
                            break;
                        }
                    }
                    catch
                    {}
                }
            }

            return sEncodedValue;
        }
	}


}
