using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace CSNamedPipeClient
{
    /// <summary>
    /// Sends text lines to a named pipe ("\\.\pipe\&lt;name&gt;" or the bare name), the way
    /// IDComponent.NamedPipes.NamedPipe reads them (UTF-8, one message a line).
    /// </summary>
    public class NativeNamedPipeClient
    {
        private const string Prefix = @"\\.\pipe\";

        public string PipeName { get; set; }

        /// <summary>True when the listener took the message; false when no listener answered within a second.</summary>
        public bool SendMessage(string message)
        {
            string name = PipeName ?? string.Empty;
            if (name.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
                name = name.Substring(Prefix.Length);
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", name, PipeDirection.Out))
                {
                    pipe.Connect(1000);
                    using (StreamWriter writer = new StreamWriter(pipe, new UTF8Encoding(false)))
                        writer.WriteLine(message);
                }
                return true;
            }
            catch (TimeoutException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
