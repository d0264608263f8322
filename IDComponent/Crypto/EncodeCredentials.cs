using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using IDComponent.AppResource;
using IDComponent.BackupRestore;
using IDComponent.Utility;

namespace IDComponent.Crypto
{
    /// <summary>
    /// Encodes the signed-in account's saved password and private key with the backup engine
    /// (--string-encode) and keeps the encoded forms in the account's server profile
    /// (EncodedPassword, EncodedKey), for engine runs that start without the UI.
    /// </summary>
    public class EncodeCredentials
    {
        public bool EVSEncode()
        {
            Util util = new Util();
            try
            {
                string user = string.Empty;
                util.ReadUserProfile(Util.JoinPath(util.APPDATA_PATH, util.IBCOMMON), util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "UserName", ref user);
                if (string.IsNullOrEmpty(user))
                    return false;
                string folder = Util.JoinPath(Util.JoinPath(util.APPDATA_PATH, util.IBCOMMON), user.Trim());
                string password = Saved(Path.Combine(folder, user.Trim() + ".txt"));
                string key = Saved(Path.Combine(folder, ResourceDictionary.Resources.GetResource("PvtKeyFile")));
                bool ok = password.Length > 0 && util.WriteUserServerProfile("EncodedPassword", Encode(password), user);
                if (key.Length > 0)
                    ok &= util.WriteUserServerProfile("EncodedKey", Encode(key), user);
                return ok;
            }
            catch (Exception ex)
            {
                util.Write_Trace("EncodeCredentials.EVSEncode: " + ex.Message);
                return false;
            }
        }

        /// <summary>A credential file as written at login (Util.EncryptPwd, Unicode), decrypted; empty when absent.</summary>
        private static string Saved(string file)
        {
            file = Util.FixPath(file);
            return File.Exists(file) ? Util.DecryptPwd(File.ReadAllText(file, Encoding.Unicode).Trim()) ?? string.Empty : string.Empty;
        }

        /// <summary>Runs the engine's string encoding and returns what follows "Encoded string=".</summary>
        private static string Encode(string value)
        {
            string exe = new EVSOperations(Util.GetAppDataPath(), AppDomain.CurrentDomain.BaseDirectory, false).GetEngineExePath(false);
            ProcessStartInfo info = new ProcessStartInfo(exe, "--string-encode=\"" + value.Replace("\"", "\\\"") + "\"") { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
            using (Process p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                const string marker = "Encoded string=";
                int at = output.IndexOf(marker, StringComparison.Ordinal);
                if (at < 0)
                    throw new InvalidOperationException("engine gave no encoded string");
                return output.Substring(at + marker.Length).Trim();
            }
        }
    }
}
