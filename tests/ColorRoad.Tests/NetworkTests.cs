/*
 * Runs the client's online login and reconnection over real Lidgren sockets on loopback. Most
 * tests start GameServer.Server in-process, run the example with Program.Start on a per-test temp
 * save, point GameLogin at the server's port, then pump EngineHost frames in RunUntil until a
 * condition holds. Two tests use a bare NetServer whose messages the test writes or leaves
 * unanswered. The services are reached through static Instance properties, so handlers added to
 * ClientNetworkService and ClientService are removed before a test ends. Dispose shuts the client
 * down, stops any server, resets the engine and deletes the save.
 */
extern alias GameServer;
using System;
using System.IO;
using System.Net;
using System.Threading;
using Gravity.ColorRoad;
using Lidgren.Network;
using UnityEngine;
using Xunit;
using Server = GameServer::GameServer.Server;

namespace ColorRoad.Tests
{
    /// <summary>
    /// The online login: the example's Startup scene with GameLogin pointed at the server
    /// stand-in, started in-process on 127.0.0.1.
    /// </summary>
    public class NetworkTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own save folder.
        /// </summary>
        readonly string save = Path.Combine(Path.GetTempPath(), "cr-net-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// This stays null in tests that use a bare NetServer, and is set to null after a manual
        /// stop, so Dispose checks it first.
        /// </summary>
        Server server;

        public NetworkTests()
        {
            EngineHost.Reset();
        }

        public void Dispose()
        {
            NetworkCore.Instance.Shutdown();
            if (server != null)
                server.Stop();
            EngineHost.Reset();
            if (Directory.Exists(save))
                Directory.Delete(save, true);
        }

        int StartServer(int version = 1)
        {
            // The port passed is 0 and the port the game uses is read back from Port after Start.
            // Version 1 is the default; the mismatch test passes 2.
            server = new Server(0, version);
            server.Start();
            return server.Port;
        }

        /// <summary>
        /// A run of the example on the same save folder, the login pointed at 127.0.0.1:port.
        /// </summary>
        GameLogin StartGame(int port)
        {
            // Each run starts from a fresh engine but reuses the same save folder, so a second run
            // in one test begins with what the first stored.
            EngineHost.Reset();
            Program.Start(save);
            var login = UnityEngine.Object.FindObjectOfType<GameLogin>();
            // Both are set before the test pumps any frame, so the login attempt uses this
            // address.
            login.gameServer = "127.0.0.1";
            login.gameServerPort = port;
            return login;
        }

        // Each frame takes at least a millisecond, so a simulated wait leaves the server's thread
        // real time to answer.
        static void RunUntil(Func<bool> done, float seconds = 60f)
        {
            // unscaledTime moves with simulated frames, so the limit is engine time, not wall
            // time. The loop returns quietly on timeout and leaves the check to the asserts.
            float end = Time.unscaledTime + seconds;
            while (!done() && Time.unscaledTime < end)
            {
                EngineHost.Frame();
                Thread.Sleep(1);
            }
        }

        [Fact]
        public void FirstLoginCreatesAccountAndSecondRunLogsInAtOnce()
        {
            int port = StartServer();
            int created = 0;
            // The count must stay at 1 after the second run, showing that run logs in with the
            // stored account instead of creating one.
            Action<AccountResult> onCreated = r => created++;
            ClientNetworkService.Instance.ReplyCreateAccountEvent += onCreated;
            try
            {
                var login = StartGame(port);
                RunUntil(() => login.IsDone);
                Assert.Equal(1f, login.Progress);
                Assert.Equal(1, created);
                Assert.Equal(LocalServerService.NetworkMode.Online, LocalServerService.Instance.Mode);
                // UserID can arrive after login reports done, so a short extra wait comes before
                // it is read.
                RunUntil(() => LocalServerService.Instance.AccountMessage.UserID != null, 5f);
                Assert.Equal("10001", LocalServerService.Instance.AccountMessage.UserID);
                Assert.Equal(1, LocalServerService.Instance.GameStateMessage.PlayerLevel);

                // The client is shut down so the second run connects from scratch against the same
                // server.
                NetworkCore.Instance.Shutdown();
                login = StartGame(port);
                RunUntil(() => login.IsDone);
                Assert.Equal(1f, login.Progress);
                Assert.Equal(1, created);
            }
            finally
            {
                ClientNetworkService.Instance.ReplyCreateAccountEvent -= onCreated;
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OtherServerVersionOpensTheBoxAndYesPlaysOffline(bool yes)
        {
            var login = StartGame(StartServer(2));
            // This waits until the login's own message box is the current one.
            RunUntil(() => MessageBoxManager.Instance.CurrentMessageBox == login.messageBoxName);
            // After 11 s of engine time the box is still pending, so the login does not finish on
            // its own while the question is open.
            EngineHost.Wait(11f);
            Assert.False(login.IsDone);

            (yes ? MessageBoxManager.Instance.Yes : MessageBoxManager.Instance.No).Execute();
            Assert.Equal(yes, login.IsDone);
            Assert.Equal(!yes, EngineHost.QuitRequested);
            if (yes)
            {
                Assert.True(ConnectionController.Instance.DisableNetwork);
                Assert.True(login.Progress < 1f);
            }
        }

        /// <summary>
        /// With no server the login goes offline after one timeout, also when a reconnect starts
        /// another attempt while the first is pending.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NoServerGoesOfflineAfterTheTimeout(bool reconnect)
        {
            // Starting then stopping the server gives a port that nothing listens on.
            int port = StartServer();
            server.Stop();
            var login = StartGame(port);
            int timeouts = 0;
            // The handler is attached only once the controller is Connecting, so the single
            // counted timeout belongs to this attempt.
            RunUntil(() => ConnectionController.Instance != null && ConnectionController.Instance.CurrentState == ConnectionController.NetworkState.Connecting);
            ConnectionController.Instance.ConnectionTimeout += () => timeouts++;
            float start = Time.unscaledTime;
            if (reconnect)
                ConnectionController.Instance.Reconnect();
            RunUntil(() => login.IsDone);
            // One more second lets any late second timeout show up in the count.
            EngineHost.Wait(1f);

            Assert.Equal(1, timeouts);
            Assert.True(Time.unscaledTime - start >= ConnectionController.Instance.connectTimeout - 0.1f);
            Assert.True(ConnectionController.Instance.DisableNetwork);
            Assert.Equal(NetConnectionStatus.Disconnected, NetworkCore.Instance.Client.ConnectionStatus);
        }

        /// <summary>
        /// A refused account goes offline once: the version request's timeout does not begin the
        /// offline game a second time.
        /// </summary>
        [Fact]
        public void FailedAccountCreationGoesOfflineOnce()
        {
            // This peer accepts the connection, but the test never reads or answers it, so the
            // version request gets no reply.
            var peer = new NetServer(new NetPeerConfiguration("ColorRoad") { LocalAddress = IPAddress.Loopback });
            peer.Start();
            int pushes = 0;
            Action<NetBuffer> onPush = b => pushes++;
            try
            {
                var login = StartGame(peer.Port);
                RunUntil(() => ConnectionController.Instance != null && ConnectionController.Instance.CurrentState == ConnectionController.NetworkState.Connected);
                ClientService.Instance.PushPlayerDataEvent += onPush;
                // The refusal is raised directly on the service instead of coming from the peer.
                ClientNetworkService.Instance.RaiseReplyCreateAccountEvent(AccountResult.InvalidUsername);
                Assert.True(login.IsDone);
                // The wait outlasts the unanswered version request. pushes must still be 1,
                // meaning the offline game began only once.
                EngineHost.Wait(11f);
                Assert.Equal(1, pushes);
            }
            finally
            {
                ClientService.Instance.PushPlayerDataEvent -= onPush;
                peer.Shutdown("done");
            }
        }

        /// <summary>
        /// The server goes away after a login and every connect attempt fails fast (Disconnected):
        /// the attempts stop with the connectRetry-th reconnection timeout, not long after.
        /// </summary>
        [Fact]
        public void ReconnectingStopsAtConnectRetryWhileTheServerStaysAway()
        {
            var login = StartGame(StartServer());
            RunUntil(() => login.IsDone);
            // The handshake and timeout are shortened only after login is done, so they affect the
            // reconnect attempts alone.
            var controller = FailFast();
            int failed = 0, reconnected = 0;
            controller.ReconnectionFailed += () => failed++;
            controller.Reconnected += () => reconnected++;

            // The field is set to null so Dispose does not stop the server twice.
            server.Stop();
            server = null;
            // The limit allows one timeout per retry plus one. For example, if connectRetry were 3
            // with the 1 s timeout, the limit would be 4 s.
            RunUntil(() => failed > 0, (controller.connectRetry + 1) * controller.connectTimeout);

            Assert.True(failed > 0);
            Assert.Equal(0, reconnected);
            // After the last failure RetryConnection is off and the game has fallen back to
            // Offline.
            Assert.False(controller.RetryConnection);
            Assert.Equal(LocalServerService.NetworkMode.Offline, LocalServerService.Instance.Mode);
            EngineHost.Wait(1f);
            Assert.Equal(NetConnectionStatus.Disconnected, NetworkCore.Instance.Client.ConnectionStatus);
        }

        /// <summary>
        /// The logged-in controller with a 1 s timeout, each connect attempt failing at once.
        /// </summary>
        static ConnectionController FailFast()
        {
            var controller = ConnectionController.Instance;
            // Each reconnect attempt gives up after 1 s.
            controller.connectTimeout = 1f;
            var config = NetworkCore.Instance.Client.Configuration;
            // With one handshake attempt resent after 0.02 s, Lidgren drops an unanswered connect
            // quickly, so attempts end as Disconnected instead of running out the timeout.
            config.MaximumHandshakeAttempts = 1;
            config.ResendHandshakeInterval = 0.02f;
            return controller;
        }

        [Fact]
        public void ServerBackWithinTheRetriesReconnectsOnceAndLogsInAgain()
        {
            int port = StartServer();
            var login = StartGame(port);
            RunUntil(() => login.IsDone);
            var controller = FailFast();
            int drops = 0, reconnected = 0, logins = 0;
            controller.Disconnected += () => drops++;
            controller.Reconnected += () => reconnected++;
            Action<LoginResult, LoginReplyMessage> onLogin = (r, m) => logins++;
            ClientNetworkService.Instance.ReplyLoginEvent += onLogin;

            server.Stop();
            // More than one Disconnected means the drop plus at least one failed attempt. The 0.5
            // s limit keeps the server away for only part of a retry cycle.
            RunUntil(() => drops > 1, 0.5f);
            // The new server listens on the same port, so the client's stored address still works.
            server = new Server(port, 1);
            server.Start();
            RunUntil(() => reconnected > 0, 2 * controller.connectTimeout);
            // The extra wait would catch a second Reconnected, and the assert requires exactly
            // one.
            EngineHost.Wait(2 * controller.connectTimeout);
            ClientNetworkService.Instance.ReplyLoginEvent -= onLogin;

            Assert.Equal(1, reconnected);
            Assert.Equal(ConnectionController.NetworkState.Connected, controller.CurrentState);
            Assert.True(logins > 0);
        }

        [Fact]
        public void OnlineStartBeginsTheDayAndTheSessionOutlivesStartup()
        {
            var login = StartGame(StartServer());
            RunUntil(() => login.IsDone);
            // Avatar_01 in the bag shows that online login filled inventory data before the day
            // began.
            Assert.True(BagManager.Instance.UnlockItemDictionary.ContainsKey("Avatar_01"));

            var startup = UnityEngine.Object.FindObjectOfType<StartupController>();
            RunUntil(() => startup.ShowStartGameButton);
            startup.StartGame.Execute();
            EngineHost.Wait(3f);
            // Switching to MainMenu keeps the connection, so the session outlives the Startup
            // scene.
            Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(ConnectionController.NetworkState.Connected, ConnectionController.Instance.CurrentState);
        }

        /// <summary>
        /// NetworkCore decodes each data message with MessageCodec and hands it to the handler
        /// registered for its id; a message the codec did not encode reaches no handler.
        /// </summary>
        [Fact]
        public void DataMessagesAreDecodedAndDispatchedById()
        {
            var peer = new NetServer(new NetPeerConfiguration("ColorRoad") { LocalAddress = IPAddress.Loopback });
            peer.Start();
            // The codec is built on the server peer so the test can encode messages the way
            // NetworkCore expects to decode them.
            var codec = new MessageCodec(peer);
            int version = 0;
            var created = (AccountResult)(-1);
            Action<int> onVersion = v => version = v;
            Action<AccountResult> onCreated = r => created = r;
            ClientNetworkService.Instance.ReplyGetServerVersionEvent += onVersion;
            ClientNetworkService.Instance.ReplyCreateAccountEvent += onCreated;
            try
            {
                // Init gives the address, Start runs the client, and Connect dials. The loop then
                // gives the handshake up to 100 × 10 ms = 1 s.
                NetworkCore.Instance.Init("127.0.0.1", peer.Port);
                NetworkCore.Instance.Start();
                NetworkCore.Instance.Connect();
                for (int i = 0; i < 100 && peer.ConnectionsCount == 0; i++)
                    Thread.Sleep(10);

                // Each message is a ushort id followed by one int, encoded only when asked.
                Action<ClientServiceMsgType, int, bool> send = (type, value, encode) =>
                {
                    var om = peer.CreateMessage();
                    om.Write((ushort)type);
                    om.Write(value);
                    if (encode)
                        codec.EncodeMessage(om);
                    peer.SendMessage(om, peer.Connections[0], NetDeliveryMethod.ReliableOrdered);
                };
                // Version 7 is sent unencoded, and the final value of 42 shows this message
                // reached no handler.
                send(ClientServiceMsgType.ReplyGetServerVersion, 7, false);
                // Id 1 carries 8, and neither subscribed value ends up as 8.
                send((ClientServiceMsgType)1, 8, true);
                send(ClientServiceMsgType.ReplyCreateAccount, (int)AccountResult.InvalidUsername, true);
                send(ClientServiceMsgType.ReplyGetServerVersion, 42, true);
                // ReliableOrdered delivers in send order, so by the time version 42 is handled,
                // the create-account reply sent before it has been handled as well.
                for (int i = 0; i < 100 && version == 0; i++)
                {
                    Thread.Sleep(10);
                    NetworkCore.Instance.GetMessage();
                }

                Assert.Equal(42, version);
                Assert.Equal(AccountResult.InvalidUsername, created);
            }
            finally
            {
                ClientNetworkService.Instance.ReplyGetServerVersionEvent -= onVersion;
                ClientNetworkService.Instance.ReplyCreateAccountEvent -= onCreated;
                peer.Shutdown("done");
            }
        }
    }
}
