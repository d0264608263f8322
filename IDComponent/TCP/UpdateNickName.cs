namespace IDComponent.TCP
{
    /// <summary>The computer's name at the web service (nick name) changed; the service keeps it for the profile.</summary>
    public class UpdateNickName : TCPMessage
    {
        public UpdateNickName()
        {
        }

        public UpdateNickName(string userName, string nickName, string contents)
        {
            UserName = userName;
            NickName = nickName;
            Contents = contents;
        }

        public string UserName { get; set; }

        public string NickName { get; set; }
    }
}
