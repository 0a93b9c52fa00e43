/*
 * Turns each IServerNetworkService call into one outgoing Lidgren message on NetworkCore's client.
 * CreateRequest logs the request and writes its type first, the public method appends any argument
 * (a plain string, or an object as JSON through WriteObject), and Send encodes the finished
 * message and sends it. The receiver reads the ushort type before anything else, so this order has
 * to hold.
 */
using System.Reflection;
using Lidgren.Network;

namespace Gravity.ColorRoad
{
    /// <summary>
    /// Sends each request to the game server over NetworkCore's client: the message type as a
    /// ushort, then the arguments, encoded by MessageCodec.
    /// </summary>
    public class RemoteServerService : IServerNetworkService
    {
        private static readonly ILogger logger = new UnityLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void GetServerVersion()
        {
            Send(CreateRequest(ClientServiceMsgType.RequestGetServerVersion));
        }

        public void Login(string loginToken)
        {
            var om = CreateRequest(ClientServiceMsgType.RequestLogin);
            om.Write(loginToken);
            Send(om);
        }

        public void CreateAccount(AccountArgs args)
        {
            var om = CreateRequest(ClientServiceMsgType.RequestCreateAccount);
            om.WriteObject(args);
            Send(om);
        }

        public void SetPlatformInfo(PlatformInfo info)
        {
            var om = CreateRequest(ClientServiceMsgType.RequestSetPlatformInfo);
            om.WriteObject(info);
            Send(om);
        }

        public void GetAccountData()
        {
            Send(CreateRequest(ClientServiceMsgType.RequestGetAccountData));
        }

        public void GetGameStateData()
        {
            Send(CreateRequest(ClientServiceMsgType.RequestGetGameStateData));
        }

        public void GetMailboxData()
        {
            Send(CreateRequest(ClientServiceMsgType.RequestGetMailboxData));
        }

        public void GetSocialData()
        {
            Send(CreateRequest(ClientServiceMsgType.RequestGetSocialData));
        }

        public void GetPopup()
        {
            Send(CreateRequest(ClientServiceMsgType.RequestGetPopup));
        }

        private NetOutgoingMessage CreateRequest(ClientServiceMsgType type)
        {
            logger.Info("Request {0}", type);
            var om = NetworkCore.Instance.Client.CreateMessage();
            // The enum is cast to ushort, so its values must fit in 16 bits.
            om.Write((ushort)type);
            return om;
        }

        private void Send(NetOutgoingMessage om)
        {
            var client = NetworkCore.Instance.Client;
            // Encoding runs after every write because the codec scrambles the whole message body
            // as it stands; a fresh codec is built for each send.
            new MessageCodec(client).EncodeMessage(om);
            // ReliableOrdered makes Lidgren resend lost messages and deliver them in the order
            // they were sent.
            client.SendMessage(om, NetDeliveryMethod.ReliableOrdered);
        }
    }
}
