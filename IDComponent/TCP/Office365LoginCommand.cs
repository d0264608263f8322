/*
 * A message that carries Office 365 credentials: the constructor copies the user name and password
 * into its own properties and puts the extra argument in the inherited Contents.
 */
namespace IDComponent.TCP
{
    /// <summary>Office 365 credentials for the service's mailbox listing.</summary>
    public class Office365LoginCommand : TCPMessage
    {
        /// <summary>
        /// Leaves every property at its default.
        /// </summary>
        public Office365LoginCommand()
        {
        }

        public Office365LoginCommand(string userName, string password, string contents)
        {
            UserName = userName;
            Password = password;
            Contents = contents;
        }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
