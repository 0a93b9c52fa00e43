/*
 * Handler signature for an incoming Lidgren message, stored in NetworkMessageHandlers.
 */
using Lidgren.Network;

namespace Gravity.ColorRoad
{
    public delegate void NetworkMessageDelegate(NetIncomingMessage im);
}
