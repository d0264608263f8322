/*
 * Starts a FileWriterPipeServer on a fresh temp root, then has the singleton FileWriterPipeClient
 * send a GrantPermissions request for a subfolder that does not exist yet. The test checks two
 * things: that PrioritySend reports success, and that the folder now exists, which shows the
 * server carried out the request.
 */
using System.IO;
using IDComponent.NamedPipes;
using Xunit;

namespace IDComponent.Tcp.Tests
{
    public class PipeTests
    {
        [Fact]
        public void WriteRequestFromClientIsCarriedOutByServer()
        {
            string root = Path.Combine(Path.GetTempPath(), "fwpipe_" + Path.GetRandomFileName());
            string folder = Path.Combine(root, "LDBNEW");
            FileWriterPipeServer server = new FileWriterPipeServer(root, root);
            Directory.CreateDirectory(root);
            server.Start();
            try
            {
                FileWriterPipeClient.Instance.Initialize("profile1");
                // The LDBNEW folder is not created by the test itself, so its existence afterwards
                // can only come from the server's handling of the message.
                bool done = FileWriterPipeClient.Instance.PrioritySend(new FileWriterMessage { FolderPath = folder, Command = FileWriterCommand.GrantPermissions });
                Assert.True(done);
                Assert.True(Directory.Exists(folder));
            }
            finally
            {
                // The server is stopped before the folder tree is deleted.
                server.Stop();
                Directory.Delete(root, true);
            }
        }
    }
}
