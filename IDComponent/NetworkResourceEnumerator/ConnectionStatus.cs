namespace NetworkResourceEnumerator
{
    /// <summary>Result of connecting to a network or Wi-Fi storage device.</summary>
    public enum ConnectionStatus
    {
        Success,
        Failure,
        AlreadyConnected,
        AuthenticationFailed,
        InvalidUserNameOrPassword,
        FailedToAccess,
        IsRemoteStorageConnection
    }
}
