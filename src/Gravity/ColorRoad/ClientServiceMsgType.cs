/*
 * Request ids run in a row from 101 to 109, while reply and push ids are scattered across the
 * ushort range. A received id can map to only one name because every value listed here is
 * distinct; adding or editing a value must keep it that way. Changing any number changes the id on
 * both client and server.
 */
namespace Gravity.ColorRoad
{
    /// <summary>
    /// Message ids, shared with the server stand-in (stubs/GameServer links this file).
    /// </summary>
    public enum ClientServiceMsgType : ushort
    {
        // Requests
        RequestGetServerVersion = 101,
        /// <summary>
        /// The requests go up by one, so a new request would continue the run at 110.
        /// </summary>
        RequestLogin = 102,
        RequestCreateAccount = 103,
        RequestSetPlatformInfo = 104,
        RequestGetAccountData = 105,
        RequestGetGameStateData = 106,
        RequestGetMailboxData = 107,
        RequestGetSocialData = 108,
        RequestGetPopup = 109,

        // Replies and pushes (ClientNetworkService)
        ReplyCreateAccount = 39017,
        ReplyLogin = 60295,
        ReplyLogout = 46145,
        ReplyReconnect = 55608,
        ReplyGetServerVersion = 23190,
        ReplySetUsername = 38905,
        ReplySetUserIcon = 17426,
        ReplySetPlayerLevel = 55331,
        ReplySetDeviceToken = 49423,
        ReplySetPlatformInfo = 6290,
        PushAccountData = 47000,
        PushGameStateData = 29861,
        PushMailboxData = 18766,
        PushSocialData = 18156,
        PushSystemEvent = 58754,
        ReplyReadMail = 55693,
        ReplySendServiceMail = 8785,
        ReplyDownloadCloudDocument = 1391,
        ReplyUploadCloudDocument = 50946,
        ReplySyncCloudDocument = 15988,

        // Replies and pushes (ClientService)
        NotifyError = 12565,
        PushPlayerData = 10033,
        /// <summary>
        /// At 65508 this is close to the ushort maximum of 65535; larger values do not compile.
        /// </summary>
        PushInventoryData = 65508,
        PushStateData = 27345,
        ReplyGameOverSettlement = 14982,
        ReplyUnlockItems = 44173,
        ReplySelectPlayerAvatar = 31116,
        ReplyClaimNormalReward = 26179,
        ReplySetTutorialState = 19462,
        ReplyGetTutorialState = 17161,
        ReplySetTutorialFlag = 16462,
        ReplyGetTutorialFlag = 20314,
        ReplyChangePlayerFlag = 53863,
        ReplySoloGameOverSettlement = 17744,
        ReplyBattleRoyaleStatistic = 34078,
        ReplyClaimDailyReward = 3026,
        ReplyClaimTermlyReward = 318,
        ReplyRefreshTermlyState = 63914,
        ReplyRandomVirtualHead = 40935,
    }
}
