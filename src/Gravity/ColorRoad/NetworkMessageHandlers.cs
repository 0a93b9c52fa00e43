using System.Collections.Generic;

namespace Gravity.ColorRoad
{
    /// <summary>
    /// Message type to handler table; registering a type again replaces its handler.
    /// </summary>
    public class NetworkMessageHandlers
    {
        private readonly Dictionary<ushort, NetworkMessageDelegate> handlers = new Dictionary<ushort, NetworkMessageDelegate>();

        public void RegisterHandler(ushort msgType, NetworkMessageDelegate handler)
        {
            handlers[msgType] = handler;
        }

        public NetworkMessageDelegate GetHandler(ushort msgType)
        {
            NetworkMessageDelegate handler;
            handlers.TryGetValue(msgType, out handler);
            return handler;
        }
    }
}
