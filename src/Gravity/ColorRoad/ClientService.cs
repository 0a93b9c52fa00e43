/*
 * Turns incoming Lidgren network messages into typed C# events for the game client, and exposes
 * one shared instance. Each private reader method takes a NetIncomingMessage and reads its fields
 * in a fixed order. It casts integer codes to result enums and raises the matching event when
 * something has subscribed. RegisterHandlers pairs each ClientServiceMsgType value with its reader
 * in the handlers table, keyed by the value's ushort form. The public Raise methods fire the same
 * events from values that are already decoded, so subscribers get identical callbacks from either
 * path. The single instance is created lazily through a nested holder class.
 */
using System;
using System.Reflection;
using UnityEngine;
using Lidgren.Network;

namespace Gravity.ColorRoad
{
    /// <summary>
    /// 支持事件的渠道服务
    /// </summary>
    public class ClientService
    {
        /// <summary>
        /// MethodInfo.GetCurrentMethod() in a static field initializer runs inside this type's
        /// static constructor, so DeclaringType resolves to ClientService and the logger is named
        /// after it.
        /// </summary>
        private static readonly ILogger logger = new UnityLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Dispatch table from message type number to reader method. It is internal, so other code
        /// in the assembly can reach the table that RegisterHandlers fills.
        /// </summary>
        internal NetworkMessageHandlers handlers = new NetworkMessageHandlers();

        /// <summary>
        /// 通知错误
        /// </summary>
        public event Action<ServerError> NotifyErrorEvent;

        /// <summary>
        /// 回复创建账号
        /// </summary>
        public event Action<AccountResult, string> ReplyCreateAccountEvent;

        /// <summary>
        /// 回复登录
        /// </summary>
        public event Action<LoginResult, string> ReplyLoginEvent;

        /// <summary>
        /// 回复退出登录
        /// </summary>
        public event Action<LoginResult> ReplyLogoutEvent;

        /// <summary>
        /// 回复设置昵称
        /// </summary>
        public event Action<AccountResult> ReplySetUsernameEvent;

        /// <summary>
        /// 回复设置图像
        /// </summary>
        public event Action<AccountResult> ReplySetUserIconEvent;

        /// <summary>
        /// 推送玩家数据
        /// </summary>
        public event Action<NetBuffer> PushPlayerDataEvent;

        /// <summary>
        /// 推送物品信息
        /// </summary>
        public event Action<NetBuffer> PushInventoryDataEvent;

        /// <summary>
        /// 推送游戏状态
        /// </summary>
        public event Action<NetBuffer> PushStateDataEvent;

        /// <summary>
        /// 回复游戏结算
        /// </summary>
        public event Action<SettlementResult> ReplyGameOverSettlementEvent;

        /// <summary>
        /// 回复解锁物品
        /// </summary>
        public event Action<InventoryResult> ReplyUnlockItemsEvent;

        /// <summary>
        /// 回复切换头像
        /// </summary>
        public event Action<SelectionResult> ReplySelectPlayerAvatarEvent;

        /// <summary>
        /// 回复领取奖励
        /// </summary>
        public event Action<int, InventoryResult> ReplyClaimNormalRewardEvent;

        /// <summary>
        /// 回复设置新手引导状态
        /// </summary>
        public event Action<MissionResult, int> ReplySetTutorialStateEvent;

        /// <summary>
        /// 回复获取新手引导状态
        /// </summary>
        public event Action<int> ReplyGetTutorialStateEvent;

        /// <summary>
        /// 回复设置新手引导标识
        /// </summary>
        public event Action<MissionResult, uint> ReplySetTutorialFlagEvent;

        /// <summary>
        /// 回复获取新手引导标识
        /// </summary>
        public event Action<uint> ReplyGetTutorialFlagEvent;

        /// <summary>
        /// 回复修改玩家标记
        /// </summary>
        public event Action<SelectionResult, string> ReplyChangePlayerFlagEvent;

        /// <summary>
        /// 回复单人游戏结算
        /// </summary>
        public event Action<SettlementResult, int> ReplySoloGameOverSettlementEvent;

        /// <summary>
        /// 回复禁闭岛排名结算
        /// </summary>
        public event Action<SettlementResult, int> ReplyBattleRoyaleStatisticEvent;

        /// <summary>
        /// 回复领取每日登录奖励
        /// </summary>
        public event Action<DailyRewardResult, RewardReplyMessage> ReplyClaimDailyRewardEvent;

        /// <summary>
        /// 回复领取联赛积分奖励
        /// </summary>
        public event Action<InventoryResult> ReplyClaimTermlyRewardEvent;

        /// <summary>
        /// 回复刷新联赛积分记录
        /// </summary>
        public event Action<ItemListMessage> ReplyRefreshTermlyStateEvent;

        /// <summary>
        /// 回复随机虚拟头像
        /// </summary>
        public event Action<InventoryResult, VirtualHeadData> ReplyRandomVirtualHeadEvent;

        /// <summary>
        /// Maps each message type to exactly one reader in this class. A message type with no entry
        /// here gets no reader from this table. A new reply needs four things: an event, a reader,
        /// an entry here, and a Raise method.
        /// </summary>
        private void RegisterHandlers()
        {
            RegisterHandler(ClientServiceMsgType.NotifyError, NotifyError);
            RegisterHandler(ClientServiceMsgType.ReplyCreateAccount, ReplyCreateAccount);
            RegisterHandler(ClientServiceMsgType.ReplyLogin, ReplyLogin);
            RegisterHandler(ClientServiceMsgType.ReplyLogout, ReplyLogout);
            RegisterHandler(ClientServiceMsgType.ReplySetUsername, ReplySetUsername);
            RegisterHandler(ClientServiceMsgType.ReplySetUserIcon, ReplySetUserIcon);
            RegisterHandler(ClientServiceMsgType.PushPlayerData, PushPlayerData);
            RegisterHandler(ClientServiceMsgType.PushInventoryData, PushInventoryData);
            RegisterHandler(ClientServiceMsgType.PushStateData, PushStateData);
            RegisterHandler(ClientServiceMsgType.ReplyGameOverSettlement, ReplyGameOverSettlement);
            RegisterHandler(ClientServiceMsgType.ReplyUnlockItems, ReplyUnlockItems);
            RegisterHandler(ClientServiceMsgType.ReplySelectPlayerAvatar, ReplySelectPlayerAvatar);
            RegisterHandler(ClientServiceMsgType.ReplyClaimNormalReward, ReplyClaimNormalReward);
            RegisterHandler(ClientServiceMsgType.ReplySetTutorialState, ReplySetTutorialState);
            RegisterHandler(ClientServiceMsgType.ReplyGetTutorialState, ReplyGetTutorialState);
            RegisterHandler(ClientServiceMsgType.ReplySetTutorialFlag, ReplySetTutorialFlag);
            RegisterHandler(ClientServiceMsgType.ReplyGetTutorialFlag, ReplyGetTutorialFlag);
            RegisterHandler(ClientServiceMsgType.ReplyChangePlayerFlag, ReplyChangePlayerFlag);
            RegisterHandler(ClientServiceMsgType.ReplySoloGameOverSettlement, ReplySoloGameOverSettlement);
            RegisterHandler(ClientServiceMsgType.ReplyBattleRoyaleStatistic, ReplyBattleRoyaleStatistic);
            RegisterHandler(ClientServiceMsgType.ReplyClaimDailyReward, ReplyClaimDailyReward);
            RegisterHandler(ClientServiceMsgType.ReplyClaimTermlyReward, ReplyClaimTermlyReward);
            RegisterHandler(ClientServiceMsgType.ReplyRefreshTermlyState, ReplyRefreshTermlyState);
            RegisterHandler(ClientServiceMsgType.ReplyRandomVirtualHead, ReplyRandomVirtualHead);
        }

        /// <summary>
        /// The int is cast straight to ServerError with no range check. An unknown code therefore
        /// reaches subscribers as an unnamed enum value rather than failing.
        /// </summary>
        private void NotifyError(NetIncomingMessage im)
        {
            var error = (ServerError)im.ReadInt32();
            if (NotifyErrorEvent != null)
                NotifyErrorEvent(error);
        }

        /// <summary>
        /// Reads the result code first, then the uid string. This order must match the order in
        /// which the sender wrote them. Swapping the reads would take string length bytes as the
        /// result.
        /// </summary>
        private void ReplyCreateAccount(NetIncomingMessage im)
        {
            var result = (AccountResult)im.ReadInt32();
            var uid = im.ReadString();
            if (ReplyCreateAccountEvent != null)
                ReplyCreateAccountEvent(result, uid);
        }

        /// <summary>
        /// Same layout as account creation: an int result followed by a session id string.
        /// </summary>
        private void ReplyLogin(NetIncomingMessage im)
        {
            var result = (LoginResult)im.ReadInt32();
            var sessionId = im.ReadString();
            if (ReplyLoginEvent != null)
                ReplyLoginEvent(result, sessionId);
        }

        /// <summary>
        /// Logout reuses the LoginResult enum and carries no string after the code.
        /// </summary>
        private void ReplyLogout(NetIncomingMessage im)
        {
            var result = (LoginResult)im.ReadInt32();
            if (ReplyLogoutEvent != null)
                ReplyLogoutEvent(result);
        }

        /// <summary>
        /// The payload is only the result code. The new name itself is not echoed back in the
        /// message.
        /// </summary>
        private void ReplySetUsername(NetIncomingMessage im)
        {
            var result = (AccountResult)im.ReadInt32();
            if (ReplySetUsernameEvent != null)
                ReplySetUsernameEvent(result);
        }

        /// <summary>
        /// Same single-code payload as setting the username.
        /// </summary>
        private void ReplySetUserIcon(NetIncomingMessage im)
        {
            var result = (AccountResult)im.ReadInt32();
            if (ReplySetUserIconEvent != null)
                ReplySetUserIconEvent(result);
        }

        /// <summary>
        /// Nothing is read here. The message itself is handed on as a NetBuffer, which works
        /// because NetIncomingMessage derives from NetBuffer. Subscribers decode the payload from
        /// the current read position. Every subscriber receives the same object, so reads by one
        /// subscriber move the position seen by the next.
        /// </summary>
        private void PushPlayerData(NetIncomingMessage im)
        {
            NetBuffer buffer = im;
            if (PushPlayerDataEvent != null)
                PushPlayerDataEvent(buffer);
        }

        /// <summary>
        /// Same pass-through as PushPlayerData: subscribers decode the inventory payload themselves
        /// from the shared buffer.
        /// </summary>
        private void PushInventoryData(NetIncomingMessage im)
        {
            NetBuffer buffer = im;
            if (PushInventoryDataEvent != null)
                PushInventoryDataEvent(buffer);
        }

        /// <summary>
        /// Same pass-through as the other push readers: the state payload is left for subscribers
        /// to read.
        /// </summary>
        private void PushStateData(NetIncomingMessage im)
        {
            NetBuffer buffer = im;
            if (PushStateDataEvent != null)
                PushStateDataEvent(buffer);
        }

        /// <summary>
        /// The payload is just a SettlementResult code.
        /// </summary>
        private void ReplyGameOverSettlement(NetIncomingMessage im)
        {
            var result = (SettlementResult)im.ReadInt32();
            if (ReplyGameOverSettlementEvent != null)
                ReplyGameOverSettlementEvent(result);
        }

        /// <summary>
        /// The payload is a single InventoryResult code.
        /// </summary>
        private void ReplyUnlockItems(NetIncomingMessage im)
        {
            var result = (InventoryResult)im.ReadInt32();
            if (ReplyUnlockItemsEvent != null)
                ReplyUnlockItemsEvent(result);
        }

        /// <summary>
        /// The payload is a single SelectionResult code.
        /// </summary>
        private void ReplySelectPlayerAvatar(NetIncomingMessage im)
        {
            var result = (SelectionResult)im.ReadInt32();
            if (ReplySelectPlayerAvatarEvent != null)
                ReplySelectPlayerAvatarEvent(result);
        }

        /// <summary>
        /// Unlike most readers here, the int id comes before the result code. Reading the result
        /// first would swap the two values.
        /// </summary>
        private void ReplyClaimNormalReward(NetIncomingMessage im)
        {
            var id = im.ReadInt32();
            var result = (InventoryResult)im.ReadInt32();
            if (ReplyClaimNormalRewardEvent != null)
                ReplyClaimNormalRewardEvent(id, result);
        }

        /// <summary>
        /// The result code is read first, then the tutorial state int.
        /// </summary>
        private void ReplySetTutorialState(NetIncomingMessage im)
        {
            var result = (MissionResult)im.ReadInt32();
            var state = im.ReadInt32();
            if (ReplySetTutorialStateEvent != null)
                ReplySetTutorialStateEvent(result, state);
        }

        /// <summary>
        /// There is no result code here; the only field is the state int.
        /// </summary>
        private void ReplyGetTutorialState(NetIncomingMessage im)
        {
            var state = im.ReadInt32();
            if (ReplyGetTutorialStateEvent != null)
                ReplyGetTutorialStateEvent(state);
        }

        /// <summary>
        /// The flag is read as unsigned 32 bits, so a value with the top bit set stays positive.
        /// For example, bit pattern 0x80000000 arrives as 2147483648 rather than a negative number.
        /// </summary>
        private void ReplySetTutorialFlag(NetIncomingMessage im)
        {
            var result = (MissionResult)im.ReadInt32();
            var flag = im.ReadUInt32();
            if (ReplySetTutorialFlagEvent != null)
                ReplySetTutorialFlagEvent(result, flag);
        }

        /// <summary>
        /// Same unsigned read as the set-flag reply, with no result code in front.
        /// </summary>
        private void ReplyGetTutorialFlag(NetIncomingMessage im)
        {
            var flag = im.ReadUInt32();
            if (ReplyGetTutorialFlagEvent != null)
                ReplyGetTutorialFlagEvent(flag);
        }

        /// <summary>
        /// The result code is followed by the flag name string.
        /// </summary>
        private void ReplyChangePlayerFlag(NetIncomingMessage im)
        {
            var result = (SelectionResult)im.ReadInt32();
            var flagName = im.ReadString();
            if (ReplyChangePlayerFlagEvent != null)
                ReplyChangePlayerFlagEvent(result, flagName);
        }
        
        /// <summary>
        /// The settlement code is followed by an int progress id.
        /// </summary>
        private void ReplySoloGameOverSettlement(NetIncomingMessage im)
        {
            var result = (SettlementResult)im.ReadInt32();
            var progressID = im.ReadInt32();
            if (ReplySoloGameOverSettlementEvent != null)
                ReplySoloGameOverSettlementEvent(result, progressID);
        }

        /// <summary>
        /// Same layout as solo settlement, but the second int is passed on as the rank id.
        /// </summary>
        private void ReplyBattleRoyaleStatistic(NetIncomingMessage im)
        {
            var result = (SettlementResult)im.ReadInt32();
            var rankID = im.ReadInt32();
            if (ReplyBattleRoyaleStatisticEvent != null)
                ReplyBattleRoyaleStatisticEvent(result, rankID);
        }

        /// <summary>
        /// The result code is read first. The remaining payload is then read by ReadObject as a
        /// RewardReplyMessage, and the cast requires that call to return that type.
        /// </summary>
        private void ReplyClaimDailyReward(NetIncomingMessage im)
        {
            var result = (DailyRewardResult)im.ReadInt32();
            var message = (RewardReplyMessage)im.ReadObject(typeof(RewardReplyMessage));
            if (ReplyClaimDailyRewardEvent != null)
                ReplyClaimDailyRewardEvent(result, message);
        }

        /// <summary>
        /// The payload is a single InventoryResult code.
        /// </summary>
        private void ReplyClaimTermlyReward(NetIncomingMessage im)
        {
            var result = (InventoryResult)im.ReadInt32();
            if (ReplyClaimTermlyRewardEvent != null)
                ReplyClaimTermlyRewardEvent(result);
        }

        /// <summary>
        /// There is no result code; the whole payload is read as one ItemListMessage object.
        /// </summary>
        private void ReplyRefreshTermlyState(NetIncomingMessage im)
        {
            var message = (ItemListMessage)im.ReadObject(typeof(ItemListMessage));
            if (ReplyRefreshTermlyStateEvent != null)
                ReplyRefreshTermlyStateEvent(message);
        }

        /// <summary>
        /// The result code comes first, followed by a VirtualHeadData object read the same way as
        /// in the daily reward reply.
        /// </summary>
        private void ReplyRandomVirtualHead(NetIncomingMessage im)
        {
            var result = (InventoryResult)im.ReadInt32();
            var message = (VirtualHeadData)im.ReadObject(typeof(VirtualHeadData));
            if (ReplyRandomVirtualHeadEvent != null)
                ReplyRandomVirtualHeadEvent(result, message);
        }

        /// <summary>
        /// The Raise methods fire the same events as the readers, but take decoded values. This
        /// lets code that has no NetIncomingMessage produce identical notifications. When an event
        /// has no subscribers, its Raise method does nothing.
        /// </summary>
        public void RaiseNotifyErrorEvent(ServerError error)
        {
            if (NotifyErrorEvent != null)
                NotifyErrorEvent(error);
        }

        /// <summary>
        /// Delivers the same pair the network reader passes: result code, then uid.
        /// </summary>
        public void RaiseReplyCreateAccountEvent(AccountResult result, string uid)
        {
            if (ReplyCreateAccountEvent != null)
                ReplyCreateAccountEvent(result, uid);
        }

        public void RaiseReplyLoginEvent(LoginResult result, string sessionId)
        {
            if (ReplyLoginEvent != null)
                ReplyLoginEvent(result, sessionId);
        }

        public void RaiseReplyLogoutEvent(LoginResult result)
        {
            if (ReplyLogoutEvent != null)
                ReplyLogoutEvent(result);
        }

        public void RaiseReplySetUsernameEvent(AccountResult result)
        {
            if (ReplySetUsernameEvent != null)
                ReplySetUsernameEvent(result);
        }

        public void RaiseReplySetUserIconEvent(AccountResult result)
        {
            if (ReplySetUserIconEvent != null)
                ReplySetUserIconEvent(result);
        }

        /// <summary>
        /// The caller owns the buffer's read position. Subscribers read from wherever it currently
        /// stands, just as with the network path.
        /// </summary>
        public void RaisePushPlayerDataEvent(NetBuffer buffer)
        {
            if (PushPlayerDataEvent != null)
                PushPlayerDataEvent(buffer);
        }

        public void RaisePushInventoryDataEvent(NetBuffer buffer)
        {
            if (PushInventoryDataEvent != null)
                PushInventoryDataEvent(buffer);
        }

        public void RaisePushStateDataEvent(NetBuffer buffer)
        {
            if (PushStateDataEvent != null)
                PushStateDataEvent(buffer);
        }

        public void RaiseReplyGameOverSettlementEvent(SettlementResult result)
        {
            if (ReplyGameOverSettlementEvent != null)
                ReplyGameOverSettlementEvent(result);
        }

        public void RaiseReplyUnlockItemsEvent(InventoryResult result)
        {
            if (ReplyUnlockItemsEvent != null)
                ReplyUnlockItemsEvent(result);
        }

        public void RaiseReplySelectPlayerAvatarEvent(SelectionResult result)
        {
            if (ReplySelectPlayerAvatarEvent != null)
                ReplySelectPlayerAvatarEvent(result);
        }

        /// <summary>
        /// The first int fills the same event slot that ReplyClaimNormalReward fills with the id it
        /// reads.
        /// </summary>
        public void RaiseReplyClaimNormalRewardEvent(int count, InventoryResult result)
        {
            if (ReplyClaimNormalRewardEvent != null)
                ReplyClaimNormalRewardEvent(count, result);
        }

        /// <summary>
        /// Mirrors ReplySetTutorialState: the result code, then the state.
        /// </summary>
        public void RaiseReplySetTutorialStateEvent(MissionResult result, int state)
        {
            if (ReplySetTutorialStateEvent != null)
                ReplySetTutorialStateEvent(result, state);
        }

        public void RaiseReplyGetTutorialStateEvent(int state)
        {
            if (ReplyGetTutorialStateEvent != null)
                ReplyGetTutorialStateEvent(state);
        }

        /// <summary>
        /// Takes the flag as uint, matching the unsigned read on the network path.
        /// </summary>
        public void RaiseReplySetTutorialFlagEvent(MissionResult result, uint flag)
        {
            if (ReplySetTutorialFlagEvent != null)
                ReplySetTutorialFlagEvent(result, flag);
        }

        public void RaiseReplyGetTutorialFlagEvent(uint flag)
        {
            if (ReplyGetTutorialFlagEvent != null)
                ReplyGetTutorialFlagEvent(flag);
        }

        public void RaiseReplyChangePlayerFlagEvent(SelectionResult result, string flagName)
        {
            if (ReplyChangePlayerFlagEvent != null)
                ReplyChangePlayerFlagEvent(result, flagName);
        }

        /// <summary>
        /// The second int matches the progress id read by ReplySoloGameOverSettlement.
        /// </summary>
        public void RaiseReplySoloGameOverSettlementEvent(SettlementResult result, int progressID)
        {
            if (ReplySoloGameOverSettlementEvent != null)
                ReplySoloGameOverSettlementEvent(result, progressID);
        }

        /// <summary>
        /// The second int matches the rank id read by ReplyBattleRoyaleStatistic.
        /// </summary>
        public void RaiseReplyBattleRoyaleStatisticEvent(SettlementResult result, int rankID)
        {
            if (ReplyBattleRoyaleStatisticEvent != null)
                ReplyBattleRoyaleStatisticEvent(result, rankID);
        }

        /// <summary>
        /// Takes an already built RewardReplyMessage, so no deserialization happens on this path.
        /// </summary>
        public void RaiseReplyClaimDailyRewardEvent(DailyRewardResult result, RewardReplyMessage message)
        {
            if (ReplyClaimDailyRewardEvent != null)
                ReplyClaimDailyRewardEvent(result, message);
        }

        public void RaiseReplyClaimTermlyRewardEvent(InventoryResult result)
        {
            if (ReplyClaimTermlyRewardEvent != null)
                ReplyClaimTermlyRewardEvent(result);
        }

        public void RaiseReplyRefreshTermlyStateEvent(ItemListMessage message)
        {
            if (ReplyRefreshTermlyStateEvent != null)
                ReplyRefreshTermlyStateEvent(message);
        }

        /// <summary>
        /// Takes an already built VirtualHeadData, mirroring the object that ReplyRandomVirtualHead
        /// reads.
        /// </summary>
        public void RaiseReplyRandomVirtualHeadEvent(InventoryResult result, VirtualHeadData message)
        {
            if (ReplyRandomVirtualHeadEvent != null)
                ReplyRandomVirtualHeadEvent(result, message);
        }

        /// <summary>
        /// Private, so only the Nested holder can construct the class. This keeps one instance per
        /// application domain.
        /// </summary>
        private ClientService()
        {
        }

        /// <summary>
        /// Holder class for the singleton. Its static field is initialized when Nested is first
        /// touched, and that only happens through Instance.
        /// </summary>
        private static class Nested
        {
            /// <summary>
            /// An explicit static constructor, even an empty one, stops the type from being marked
            /// beforefieldinit. The instance is then created exactly when Nested is first accessed,
            /// and the runtime runs the initializer once even under concurrent access.
            /// </summary>
            static Nested()
            {
            }

            /// <summary>
            /// Created once by the type initializer and never reassigned.
            /// </summary>
            internal static readonly ClientService instance = new ClientService();
        }

        /// <summary>
        /// Any caller can set this property. Nothing in this class assigns it, so it stays null
        /// until set from outside.
        /// </summary>
        public IServerService ServerService { get; set; }

        /// <summary>
        /// Every access returns the same object, so handlers and event subscriptions are shared by
        /// all callers.
        /// </summary>
        public static ClientService Instance
        {
            get
            {
                return Nested.instance;
            }
        }

        /// <summary>
        /// Thin wrapper so each entry in RegisterHandlers only gives the message type and the reader
        /// method.
        /// </summary>
        private void RegisterHandler(ClientServiceMsgType msgType, NetworkMessageDelegate handler)
        {
            // The table is keyed by ushort, so ClientServiceMsgType values must fit in 16 bits. A
            // larger value such as 65537 would be truncated to 1 and collide with another entry.
            handlers.RegisterHandler((ushort)msgType, handler);
        }
    }
}
