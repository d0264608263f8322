// Stand-in for glib.Email (not served): reads a MIME file (.eml) into a MailMessage with its
// alternate views (text parts) and attachments, as its callers use it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;

namespace glib.Email
{
    public class RxMailMessage : MailMessage
    {
    }

    public class MimeReader
    {
        public RxMailMessage GetEmail(string fileName)
        {
            var message = new RxMailMessage();
            var lines = File.ReadAllText(fileName).Replace("\r\n", "\n").Split('\n');
            int index = 0;
            var headers = ReadHeaders(lines, ref index);
            string subject;
            if (headers.TryGetValue("subject", out subject))
            {
                message.Subject = subject;
            }

            ReadPart(message, headers, lines, ref index, null);
            return message;
        }

        private static Dictionary<string, string> ReadHeaders(string[] lines, ref int index)
        {
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string last = null;
            for (; index < lines.Length && lines[index].Length > 0; index++)
            {
                var line = lines[index];
                if ((line[0] == ' ' || line[0] == '\t') && last != null)
                {
                    headers[last] += " " + line.Trim();
                    continue;
                }

                var colon = line.IndexOf(':');
                if (colon > 0)
                {
                    last = line.Substring(0, colon).Trim();
                    headers[last] = line.Substring(colon + 1).Trim();
                }
            }

            index++;
            return headers;
        }

        // Reads one part's body up to the enclosing boundary; multipart bodies are read part by part.
        private static void ReadPart(RxMailMessage message, Dictionary<string, string> headers, string[] lines, ref int index, string outerBoundary)
        {
            string contentTypeText;
            var contentType = new ContentType(headers.TryGetValue("content-type", out contentTypeText) ? contentTypeText : "text/plain");
            if (contentType.MediaType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
            {
                var boundary = "--" + contentType.Boundary;
                while (index < lines.Length && lines[index] != boundary)
                {
                    index++;
                }

                while (index < lines.Length && lines[index] == boundary)
                {
                    index++;
                    var partHeaders = ReadHeaders(lines, ref index);
                    ReadPart(message, partHeaders, lines, ref index, boundary);
                }

                while (index < lines.Length && !IsBoundary(lines[index], outerBoundary))
                {
                    index++;
                }

                return;
            }

            var body = new StringBuilder();
            for (; index < lines.Length && !IsBoundary(lines[index], outerBoundary) && lines[index] != outerBoundary + "--"; index++)
            {
                body.Append(lines[index]).Append("\r\n");
            }

            if (index < lines.Length && outerBoundary != null && lines[index].StartsWith(outerBoundary + "--"))
            {
                index++;
            }

            string encoding;
            headers.TryGetValue("content-transfer-encoding", out encoding);
            var content = Decode(body.ToString(), encoding, contentType.CharSet);

            string disposition;
            var fileName = contentType.Name;
            if (headers.TryGetValue("content-disposition", out disposition))
            {
                fileName = new ContentDisposition(disposition).FileName ?? fileName;
            }

            if (fileName != null)
            {
                message.Attachments.Add(new Attachment(new MemoryStream(content), fileName, contentType.MediaType));
            }
            else
            {
                message.AlternateViews.Add(new AlternateView(new MemoryStream(content), contentType));
            }
        }

        private static bool IsBoundary(string line, string boundary)
        {
            return boundary != null && line.StartsWith(boundary);
        }

        private static byte[] Decode(string body, string transferEncoding, string charSet)
        {
            if (string.Equals(transferEncoding, "base64", StringComparison.OrdinalIgnoreCase))
            {
                return Convert.FromBase64String(body.Replace("\r\n", ""));
            }

            var encoding = string.IsNullOrEmpty(charSet) ? Encoding.UTF8 : Encoding.GetEncoding(charSet);
            if (string.Equals(transferEncoding, "quoted-printable", StringComparison.OrdinalIgnoreCase))
            {
                var bytes = new List<byte>();
                var text = body.Replace("=\r\n", "");
                for (int i = 0; i < text.Length; i++)
                {
                    if (text[i] == '=' && i + 2 < text.Length)
                    {
                        bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16));
                        i += 2;
                    }
                    else
                    {
                        bytes.AddRange(encoding.GetBytes(text[i].ToString()));
                    }
                }

                return bytes.ToArray();
            }

            return encoding.GetBytes(body);
        }
    }
}
