namespace IDComponent.TCP
{
    /// <summary>A user logged in (or out) of the main application; Contents is the user name.</summary>
    public class LoginCommand : TCPCommand
    {
        public const string CommandName = "LoginCommand";

        public LoginCommand()
        {
            Command = CommandName;
        }

        public LoginCommand(bool isLogin, string userName, string previousUser)
            : base(CommandName, userName)
        {
            IsLogin = isLogin;
            PreviousUser = previousUser ?? string.Empty;
        }

        public bool IsLogin { get; set; }

        public string PreviousUser { get; set; }
    }
}
