/*
 * Two stateless helpers. One turns a byte count held as text into a rounded size with a binary
 * unit. The other opens a TCP connection, completes a TLS handshake while capturing the
 * certificate the server presents, and formats its SHA-1 thumbprint. The thumbprint helper turns
 * every failure into an empty string instead of an exception.
 */
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace VmwareBackup
{
    public static class Utility
    {
        /// <summary>Bytes (as text) in the largest unit below 1024, e.g. "1536" gives "1.5 KB".</summary>
        public static string FormatSize(string bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB", "PB" };
            double size = Convert.ToDouble(bytes);
            int unit = 0;
            // The loop divides by 1024 until the value drops below 1024 or the last unit is
            // reached. "5242880" ends at 5 with MB; anything past the PB range stays in PB with a
            // value of 1024 or more.
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            // The rounded double is formatted with the current culture, so the decimal separator
            // can be a comma.
            return Math.Round(size, 2) + " " + units[unit];
        }

        /// <summary>
        /// SHA-1 thumbprint of the server's TLS certificate as colon-separated hex pairs (the form
        /// the disk transfer tool takes), or "" when the server cannot be reached in time.
        /// </summary>
        public static string GetRemoteCertificateThumbprint(string host, int port, int timeoutMs)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    // If the connection does not complete within timeoutMs, the method gives up
                    // with "" instead of blocking.
                    if (!client.ConnectAsync(host, port).Wait(timeoutMs))
                    {
                        return string.Empty;
                    }
                    X509Certificate certificate = null;
                    // The callback stores whatever certificate the server presents and returns
                    // true, so the handshake finishes even when validation reports errors and the
                    // thumbprint can still be read.
                    using (SslStream ssl = new SslStream(client.GetStream(), false, (s, cert, chain, errors) => { certificate = cert; return true; }))
                    {
                        // ReadTimeout bounds the handshake reads, so a server that accepts but
                        // never answers ends in an exception, which becomes "".
                        ssl.ReadTimeout = timeoutMs;
                        ssl.AuthenticateAsClient(host);
                    }
                    if (certificate == null)
                    {
                        return string.Empty;
                    }
                    string hex = new X509Certificate2(certificate).Thumbprint;
                    // Thumbprint is 40 hex characters, giving 20 pairs such as "AB:CD:…".
                    var pairs = new string[hex.Length / 2];
                    for (int i = 0; i < pairs.Length; i++)
                    {
                        pairs[i] = hex.Substring(i * 2, 2);
                    }
                    return string.Join(":", pairs);
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
