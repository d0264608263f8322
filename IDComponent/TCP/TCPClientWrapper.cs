/*
 * Keeps one client per process: the private constructor blocks other instances, and Instance
 * creates the client under a lock on first read.
 */
namespace IDComponent.TCP
{
    /// <summary>The one <see cref="TCPClient"/> of a program; it starts connecting when first used.</summary>
    public class TCPClientWrapper : TCPClient
    {
        private static readonly object instanceLock = new object();
        private static TCPClientWrapper instance;

        private TCPClientWrapper()
        {
        }

        public static TCPClientWrapper Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new TCPClientWrapper();
                        // Because this runs inside the lock, no caller gets the instance before
                        // its background connection attempt has begun.
                        instance.StartClientConnection();
                    }
                    return instance;
                }
            }
        }
    }
}
