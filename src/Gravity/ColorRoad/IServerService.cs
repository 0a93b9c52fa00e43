/*
 * Lists every request a game service has to accept, from accounts and login to settlements,
 * unlocks, rewards and tutorial progress. No method returns a value, so a caller cannot read a
 * result from the call itself.
 */
namespace Gravity.ColorRoad
{
    /// <summary>
    /// The game service the screens call; it answers through ClientService's events.
    /// </summary>
    public interface IServerService
    {
        void CreateAccount(string username, string password);
        void Login(string username, string password);
        void Logout();
        void SetUsername(string username);
        void GetPlayerData();
        void GetInventoryData();
        void GetStateData();
        void GameOverSettlement(int rank);
        void SoloGameOverSettlement(int progressID);
        void BattleRoyaleStatistic(int rankID);
        void UnlockItems(string itemID, ItemType itemType, int count);
        void SelectPlayerAvatar(string itemID);
        void ClaimNormalReward(int count);
        /// <summary>
        /// Tutorial state is an int and the flag a uint, matching the types State keeps them in.
        /// </summary>
        void SetTutorialState(int tutorialState);
        void GetTutorialState();
        void SetTutorialFlag(uint flag);
        void GetTutorialFlag();
        void ChangePlayerFlag(string flagName);
        void ClaimDailyReward();
        void ClaimTermlyReward(string itemID, ItemType itemType, int count);
        void RefreshTermlyState();
        void RandomVirtualHead();
        void RefreshDailyFirstGameState();
    }
}
