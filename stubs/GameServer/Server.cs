// Plain stand-in for the game's server: listens on 127.0.0.1 with the Lidgren replacement,
// answers version, login, account creation and platform info, and pushes account and game-state
// data. Accounts live in memory, keyed by login token (the device id).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.Json;
using System.Threading;
using Gravity.ColorRoad;
using Lidgren.Network;

namespace GameServer
{
    public class Server
    {
        public const string AppIdentifier = "ColorRoad";

        private class Account
        {
            public string UserID, Username, Icon = "";
            public int PlayerLevel = 1;
        }

        private readonly NetServer server;
        private readonly MessageCodec codec;
        private readonly int version;
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        private readonly Dictionary<NetConnection, Account> sessions = new Dictionary<NetConnection, Account>();
        private Thread thread;
        private volatile bool running;

        public Server(int port, int version)
        {
            var config = new NetPeerConfiguration(AppIdentifier) { LocalAddress = IPAddress.Loopback, Port = port };
            server = new NetServer(config);
            codec = new MessageCodec(server);
            this.version = version;
        }

        /// <summary>The port listened on (the one asked for, or the one the system chose for 0).</summary>
        public int Port
        {
            get { return server.Port; }
        }

        public void Start()
        {
            server.Start();
            running = true;
            thread = new Thread(Run) { IsBackground = true, Name = "GameServer" };
            thread.Start();
            Log("listening on 127.0.0.1:{0}, version {1}", Port, version);
        }

        public void Stop()
        {
            if (!running)
                return;
            running = false;
            thread.Join();
            server.Shutdown("Server shutdown");
            Log("stopped");
        }

        private static void Log(string format, params object[] args)
        {
            Console.WriteLine("[GameServer] " + string.Format(format, args));
        }

        private void Run()
        {
            while (running)
            {
                NetIncomingMessage im;
                while ((im = server.ReadMessage()) != null)
                {
                    if (im.MessageType == NetIncomingMessageType.StatusChanged)
                    {
                        var status = (NetConnectionStatus)im.ReadByte();
                        Log("{0} {1}: {2}", im.SenderEndPoint, status, im.ReadString());
                        if (status == NetConnectionStatus.Disconnected)
                            sessions.Remove(im.SenderConnection);
                    }
                    else if (im.MessageType == NetIncomingMessageType.Data)
                    {
                        codec.DecodeMessage(im);
                        Handle(im.SenderConnection, (ClientServiceMsgType)im.ReadUInt16(), im);
                    }
                }
                Thread.Sleep(5);
            }
        }

        private void Handle(NetConnection conn, ClientServiceMsgType type, NetIncomingMessage im)
        {
            Account account;
            sessions.TryGetValue(conn, out account);
            switch (type)
            {
                case ClientServiceMsgType.RequestGetServerVersion:
                    Log("version asked: {0}", version);
                    Send(conn, ClientServiceMsgType.ReplyGetServerVersion, om => om.Write(version));
                    break;

                case ClientServiceMsgType.RequestLogin:
                    string token = im.ReadString();
                    LoginResult result = accounts.TryGetValue(token, out account) ? LoginResult.Success : LoginResult.InvalidLoginToken;
                    if (account != null)
                        sessions[conn] = account;
                    Log("login {0}: {1}", token, result);
                    Send(conn, ClientServiceMsgType.ReplyLogin, om => { om.Write((int)result); om.Write("{}"); });
                    break;

                case ClientServiceMsgType.RequestCreateAccount:
                    string deviceID = ReadJson(im).GetProperty("deviceID").GetString();
                    if (!accounts.ContainsKey(deviceID))
                    {
                        int number = 10001 + accounts.Count;
                        accounts.Add(deviceID, new Account { UserID = number.ToString(), Username = "Player" + number });
                    }
                    Log("account created for {0}", deviceID);
                    Send(conn, ClientServiceMsgType.ReplyCreateAccount, om => om.Write((int)AccountResult.Success));
                    break;

                case ClientServiceMsgType.RequestSetPlatformInfo:
                    Log("platform info: {0}", ReadJson(im).GetProperty("devicePlatform"));
                    Send(conn, ClientServiceMsgType.ReplySetPlatformInfo, om => om.Write((int)AccountResult.Success));
                    break;

                case ClientServiceMsgType.RequestGetAccountData:
                    if (account == null)
                        goto default;
                    Log("push account data of {0}", account.UserID);
                    // AccountMessage: dirty flags for UserID, Username, Icon, then the fields.
                    Send(conn, ClientServiceMsgType.PushAccountData, om => { om.Write((byte)7); om.Write(account.UserID); om.Write(account.Username); om.Write(account.Icon); });
                    break;

                case ClientServiceMsgType.RequestGetGameStateData:
                    if (account == null)
                        goto default;
                    Log("push game state of {0}", account.UserID);
                    // GameStateMessage: dirty flags for LadderGroup, LadderScore, PlayerLevel, then the fields.
                    Send(conn, ClientServiceMsgType.PushGameStateData, om => { om.Write((byte)7); om.Write(0); om.Write(0L); om.Write(account.PlayerLevel); });
                    break;

                default:
                    Log("not answered: {0}", type);
                    break;
            }
        }

        private static JsonElement ReadJson(NetIncomingMessage im)
        {
            return JsonDocument.Parse(im.ReadString()).RootElement;
        }

        private void Send(NetConnection conn, ClientServiceMsgType type, Action<NetOutgoingMessage> write)
        {
            var om = server.CreateMessage();
            om.Write((ushort)type);
            write(om);
            codec.EncodeMessage(om);
            server.SendMessage(om, conn, NetDeliveryMethod.ReliableOrdered);
        }
    }
}
