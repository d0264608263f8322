using System;

namespace IDComponent.TCP
{
    /// <summary>
    /// A message between the service and its clients (main application, trays, console tools).
    /// It travels as one line of JSON that names its class, so the receiver gets the same
    /// subclass with its fields.
    /// </summary>
    public class TCPMessage
    {
        public TCPMessage()
        {
            Type = MessageType.Command;
            Contents = string.Empty;
            ProfileName = Environment.UserName;
            IsProfileSpecific = true;
        }

        public MessageType Type { get; set; }

        public string Contents { get; set; }

        /// <summary>
        /// Profile (Windows user) the message belongs to. When <see cref="IsProfileSpecific"/> is
        /// set, the service hands it only to that profile's clients.
        /// </summary>
        public string ProfileName { get; set; }

        public bool IsProfileSpecific { get; set; }
    }
}
