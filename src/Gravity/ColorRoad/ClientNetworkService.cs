/*
 * Turns incoming network messages from NetworkCore's shared dispatch table into C# events that
 * client code can subscribe to. One instance, built on first use, registers a handler for each
 * listed client message type when it is constructed. Most reply handlers read an Int32 result
 * code, sometimes followed by an object or a mail id, and raise the matching event with those
 * values. The account, game state, mailbox and social push handlers pass the message itself on as
 * a NetBuffer and leave decoding to subscribers. The public Raise methods fire the same events
 * directly, with no network message involved.
 */
using Lidgren.Network;
using System;

namespace Gravity.ColorRoad {
    public class ClientNetworkService {

        static readonly ILogger logger = new UnityLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Holds the single instance in a static readonly field; the runtime runs a type
        /// initializer once, so only one ClientNetworkService is built, and since Nested is reached
        /// only through Instance it exists by the first read of that property.
        /// </summary>
        class Nested {
            internal static readonly ClientNetworkService instance = new ClientNetworkService();
        }

        #region Net Event

        /// <summary>
        /// Only stored and returned through ServerService; nothing in this class calls into it.
        /// </summary>
        private IServerNetworkService serverService;

        /// <summary>
        /// Each event is null until something subscribes; every handler and Raise method uses
        /// ?.Invoke, so a message whose event has no subscriber is still read and then dropped
        /// without error.
        /// </summary>
        public event Action<AccountResult> ReplyCreateAccountEvent;
        public event Action<LoginResult, LoginReplyMessage> ReplyLoginEvent;
        public event Action<LoginResult> ReplyLogoutEvent;
        public event Action<LoginResult> ReplyReconnectEvent;
        public event Action<int> ReplyGetServerVersionEvent;
        public event Action<AccountResult> ReplySetUsernameEvent;
        public event Action<AccountResult> ReplySetUserIconEvent;
        public event Action<GameStateResult> ReplySetPlayerLevelEvent;
        public event Action<AccountResult> ReplySetDeviceTokenEvent;
        public event Action<AccountResult> ReplySetPlatformInfoEvent;
        public event Action<NetBuffer> PushAccountDataEvent;
        public event Action<NetBuffer> PushGameStateDataEvent;
        public event Action<NetBuffer> PushMailboxDataEvent;
        public event Action<NetBuffer> PushSocialDataEvent;
        public event Action<SystemEventMessage> PushSystemEventEvent;

        public event Action<MailResult, int> ReplyReadMailEvent;
        public event Action<ServiceMailResult> ReplySendServiceMailEvent;

        public event Action<CloudStorageResult, CloudDocumentPackage> ReplyDownloadCloudDocumentEvent;
        public event Action<CloudStorageResult> ReplyUploadCloudDocumentEvent;
        public event Action<CloudStorageResult> ReplySyncCloudDocumentEvent;

        #endregion

        /// <summary>
        /// Set once in the constructor to whatever NetworkCore.Instance.Handlers returned, so
        /// registrations land in the table NetworkCore dispatches from.
        /// </summary>
        internal NetworkMessageHandlers handlers;

        /// <summary>
        /// The handlers go into NetworkCore's table, the one its incoming messages are dispatched from.
        /// </summary>
        private ClientNetworkService() {
            handlers = NetworkCore.Instance.Handlers;
            RegisterHandlers();
        }

        /// <summary>
        /// Each message type is paired with the handler of the same name; adding a message means
        /// adding its event, its handler method and a line here, or the message never reaches this
        /// class.
        /// </summary>
        private void RegisterHandlers () {
            RegisterHandler(ClientServiceMsgType.ReplyCreateAccount, this.ReplyCreateAccount);
            RegisterHandler(ClientServiceMsgType.ReplyLogin, this.ReplyLogin);
            RegisterHandler(ClientServiceMsgType.ReplyLogout, this.ReplyLogout);
            RegisterHandler(ClientServiceMsgType.ReplyReconnect, this.ReplyReconnect);
            RegisterHandler(ClientServiceMsgType.ReplyGetServerVersion, this.ReplyGetServerVersion);
            RegisterHandler(ClientServiceMsgType.ReplySetUsername, this.ReplySetUsername);
            RegisterHandler(ClientServiceMsgType.ReplySetUserIcon, this.ReplySetUserIcon);
            RegisterHandler(ClientServiceMsgType.ReplySetPlayerLevel, this.ReplySetPlayerLevel);
            RegisterHandler(ClientServiceMsgType.ReplySetDeviceToken, this.ReplySetDeviceToken);
            RegisterHandler(ClientServiceMsgType.ReplySetPlatformInfo, this.ReplySetPlatformInfo);
            RegisterHandler(ClientServiceMsgType.PushAccountData, this.PushAccountData);
            RegisterHandler(ClientServiceMsgType.PushGameStateData, this.PushGameStateData);
            RegisterHandler(ClientServiceMsgType.PushMailboxData, this.PushMailboxData);
            RegisterHandler(ClientServiceMsgType.PushSocialData, this.PushSocialData);
            RegisterHandler(ClientServiceMsgType.PushSystemEvent, this.PushSystemEvent);

            RegisterHandler(ClientServiceMsgType.ReplyReadMail, this.ReplyReadMail);
            RegisterHandler(ClientServiceMsgType.ReplySendServiceMail, this.ReplySendServiceMail);

            RegisterHandler(ClientServiceMsgType.ReplyDownloadCloudDocument, this.ReplyDownloadCloudDocument);
            RegisterHandler(ClientServiceMsgType.ReplyUploadCloudDocument, this.ReplyUploadCloudDocument);
            RegisterHandler(ClientServiceMsgType.ReplySyncCloudDocument, this.ReplySyncCloudDocument);
        }

        /// <summary>
        /// The table is keyed by ushort, and the enum cast is unchecked by default, so message type
        /// values must fit in 16 bits or they wrap onto other keys.
        /// </summary>
        void RegisterHandler(ClientServiceMsgType msgType, NetworkMessageDelegate handler) {
            handlers.RegisterHandler((ushort)msgType, handler);
        }

        #region Reply

        /// <summary>
        /// The server's result code arrives as an Int32 and is cast to the enum without validation,
        /// so an unknown code reaches subscribers as an undefined enum value rather than failing.
        /// </summary>
        private void ReplyCreateAccount(NetIncomingMessage im) {
            var result = (AccountResult)im.ReadInt32();
            ReplyCreateAccountEvent?.Invoke(result);
        }

        private void ReplyLogin(NetIncomingMessage im) {
            var result = (LoginResult)im.ReadInt32();
            // Read after the result code because the fields must be consumed in the order the
            // server wrote them; the reply object is read and passed on whatever the result is.
            var reply = (LoginReplyMessage)im.ReadObject(typeof(LoginReplyMessage));
            ReplyLoginEvent?.Invoke(result, reply);
        }

        private void ReplyLogout(NetIncomingMessage im) {
            var result = (LoginResult)im.ReadInt32();
            ReplyLogoutEvent?.Invoke(result);
        }

        private void ReplyReconnect(NetIncomingMessage im) {
            var result = (LoginResult)im.ReadInt32();
            ReplyReconnectEvent?.Invoke(result);
        }

        /// <summary>
        /// The version arrives as a plain Int32 with no enum cast, so subscribers get the raw
        /// number to compare.
        /// </summary>
        private void ReplyGetServerVersion(NetIncomingMessage im) {
            int versionCode = im.ReadInt32();
            ReplyGetServerVersionEvent?.Invoke(versionCode);
        }

        private void ReplySetUsername(NetIncomingMessage im) {
            var result = (AccountResult)im.ReadInt32();
            ReplySetUsernameEvent?.Invoke(result);
        }

        private void ReplySetUserIcon(NetIncomingMessage im) {
            var result = (AccountResult)im.ReadInt32();
            ReplySetUserIconEvent?.Invoke(result);
        }

        /// <summary>
        /// Same shape as the account replies, but the code is cast to GameStateResult instead of
        /// AccountResult.
        /// </summary>
        private void ReplySetPlayerLevel(NetIncomingMessage im) {
            var result = (GameStateResult)im.ReadInt32();
            ReplySetPlayerLevelEvent?.Invoke(result);
        }

        private void ReplySetDeviceToken(NetIncomingMessage im) {
            var result = (AccountResult)im.ReadInt32();
            ReplySetDeviceTokenEvent?.Invoke(result);
        }

        private void ReplySetPlatformInfo(NetIncomingMessage im) {
            var result = (AccountResult)im.ReadInt32();
            ReplySetPlatformInfoEvent?.Invoke(result);
        }

        #endregion

        #region Push

        /// <summary>
        /// The incoming message is handed on as a NetBuffer with nothing read from it, so
        /// subscribers start reading at the start of the payload; several subscribers share one
        /// read position, so each one sees only what the previous ones left unread.
        /// </summary>
        private void PushAccountData(NetIncomingMessage im) {
            PushAccountDataEvent?.Invoke(im);
        }

        private void PushGameStateData(NetIncomingMessage im) {
            PushGameStateDataEvent?.Invoke(im);
        }

        private void PushMailboxData(NetIncomingMessage im) {
            PushMailboxDataEvent?.Invoke(im);
        }

        private void PushSocialData(NetIncomingMessage im) {
            PushSocialDataEvent?.Invoke(im);
        }

        /// <summary>
        /// Unlike the replies, this message carries no result code; the payload is read directly as
        /// a SystemEventMessage object.
        /// </summary>
        private void PushSystemEvent(NetIncomingMessage im) {
            var msg = (SystemEventMessage)im.ReadObject(typeof(SystemEventMessage));
            PushSystemEventEvent?.Invoke(msg);
        }

        #endregion

        #region Mail

        /// <summary>
        /// Two Int32 values in a fixed order: the result code first, then the id of the mail it
        /// refers to, both passed to subscribers together.
        /// </summary>
        private void ReplyReadMail(NetIncomingMessage im) {
            var result = (MailResult)im.ReadInt32();
            var mailID = im.ReadInt32();
            ReplyReadMailEvent?.Invoke(result, mailID);
        }

        private void ReplySendServiceMail(NetIncomingMessage im) {
            var result = (ServiceMailResult)im.ReadInt32();
            ReplySendServiceMailEvent?.Invoke(result);
        }

        #endregion

        #region CloudDocument

        /// <summary>
        /// The package is read right after the result code, even when the result reports a failure,
        /// so subscribers should check the result before trusting the package contents.
        /// </summary>
        private void ReplyDownloadCloudDocument(NetIncomingMessage im) {
            var result = (CloudStorageResult)im.ReadInt32();
            var package = (CloudDocumentPackage)im.ReadObject(typeof(CloudDocumentPackage));
            ReplyDownloadCloudDocumentEvent?.Invoke(result, package);
        }

        private void ReplyUploadCloudDocument(NetIncomingMessage im) {
            var result = (CloudStorageResult)im.ReadInt32();
            ReplyUploadCloudDocumentEvent?.Invoke(result);
        }

        private void ReplySyncCloudDocument(NetIncomingMessage im) {
            var result = (CloudStorageResult)im.ReadInt32();
            ReplySyncCloudDocumentEvent?.Invoke(result);
        }

        #endregion

        #region Raise Event

        /// <summary>
        /// The Raise methods fire the same events as the network handlers, on the caller's thread,
        /// so subscribers cannot tell a local call from a real server reply.
        /// </summary>
        public void RaiseReplyCreateAccountEvent(AccountResult result) {
            ReplyCreateAccountEvent?.Invoke(result);
        }

        public void RaiseReplyLoginEvent(LoginResult result, LoginReplyMessage reply) {
            ReplyLoginEvent?.Invoke(result, reply);
        }

        public void RaiseReplyLogoutEvent(LoginResult result) {
            ReplyLogoutEvent?.Invoke(result);
        }

        public void RaiseReplyReconnectEvent(LoginResult result) {
            ReplyReconnectEvent?.Invoke(result);
        }

        public void RaiseReplyGetServerVersionEvent(int versionCode) {
            ReplyGetServerVersionEvent?.Invoke(versionCode);
        }

        public void RaiseReplySetUsernameEvent(AccountResult result) {
            ReplySetUsernameEvent?.Invoke(result);
        }

        public void RaiseReplySetUserIconEvent(AccountResult result) {
            ReplySetUserIconEvent?.Invoke(result);
        }

        public void RaiseReplySetPlayerLevelEvent(GameStateResult result) {
            ReplySetPlayerLevelEvent?.Invoke(result);
        }

        public void RaiseReplySetDeviceTokenEvent(AccountResult result) {
            ReplySetDeviceTokenEvent?.Invoke(result);
        }

        public void RaiseReplySetPlatformInfoEvent(AccountResult result) {
            ReplySetPlatformInfoEvent?.Invoke(result);
        }

        /// <summary>
        /// Any NetBuffer can be passed; subscribers read from its current position, so it should be
        /// positioned at the start of the data they expect, just as the network path delivers it.
        /// </summary>
        public void RaisePushAccountDataEvent (NetBuffer buffer) {
            PushAccountDataEvent?.Invoke(buffer);
        }

        public void RaisePushGameStateDataEvent (NetBuffer buffer) {
            PushGameStateDataEvent?.Invoke(buffer);
        }

        public void RaisePushMailboxDataEvent (NetBuffer buffer) {
            PushMailboxDataEvent?.Invoke(buffer);
        }

        public void RaisePushSocialDataEvent (NetBuffer buffer) {
            PushSocialDataEvent?.Invoke(buffer);
        }

        /// <summary>
        /// Takes an already built SystemEventMessage, skipping the object read the network handler
        /// does.
        /// </summary>
        public void RaisePushSystemEventEvent (SystemEventMessage msg) {
            PushSystemEventEvent?.Invoke(msg);
        }

        /// <summary>
        /// The mail id is passed through unchanged, mirroring the pair the network handler reads.
        /// </summary>
        public void RaiseReplyReadMailEvent(MailResult result, int mailID) {
            ReplyReadMailEvent?.Invoke(result, mailID);
        }

        public void RaiseReplySendServiceMailEvent(ServiceMailResult result) {
            ReplySendServiceMailEvent?.Invoke(result);
        }

        public void RaiseReplyDownloadCloudDocumentEvent(CloudStorageResult result, CloudDocumentPackage package) {
            ReplyDownloadCloudDocumentEvent?.Invoke(result, package);
        }

        public void RaiseReplyUploadCloudDocumentEvent(CloudStorageResult result) {
            ReplyUploadCloudDocumentEvent?.Invoke(result);
        }

        public void RaiseReplySyncCloudDocumentEvent(CloudStorageResult result) {
            ReplySyncCloudDocumentEvent?.Invoke(result);
        }

        #endregion

        /// <summary>
        /// A plain stored reference: it is null until some other code assigns it, and any value,
        /// null included, is accepted.
        /// </summary>
        public IServerNetworkService ServerService {
            get { return serverService; }
            set { serverService = value; }
        }

        /// <summary>
        /// Returns the one shared instance; the first read builds it, which registers all handlers,
        /// so subscribing through Instance also makes sure the handlers are in NetworkCore's table.
        /// </summary>
        public static ClientNetworkService Instance {
            get { return Nested.instance; }
        }

    }
}
