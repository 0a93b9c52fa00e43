namespace Gravity.ColorRoad
{
    /// <summary>
    /// Requests to the game server; the answers arrive through ClientNetworkService's events.
    /// </summary>
    public interface IServerNetworkService
    {
        void GetServerVersion();
        void Login(string loginToken);
        void CreateAccount(AccountArgs args);
        void SetPlatformInfo(PlatformInfo info);
        void GetAccountData();
        void GetGameStateData();
        void GetMailboxData();
        void GetSocialData();
        void GetPopup();
    }
}
