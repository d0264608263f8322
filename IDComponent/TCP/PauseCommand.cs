/*
 * A pause or resume request: which job kind to act on, whose job it is, and the flag in Contents.
 */
namespace IDComponent.TCP
{
    /// <summary>Pauses ("1") or resumes ("0") a running job of a user.</summary>
    public class PauseCommand : TCPMessage
    {
        /// <summary>
        /// Leaves every property at its default, so Pausetype is PauseBackup, the enum's first
        /// member.
        /// </summary>
        public PauseCommand()
        {
        }

        public PauseCommand(PauseType pauseType, string userName, string contents)
        {
            Pausetype = pauseType;
            UserName = userName;
            Contents = contents;
        }

        public PauseType Pausetype { get; set; }

        public string UserName { get; set; }
    }
}
