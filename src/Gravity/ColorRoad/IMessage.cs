/*
 * Self-serializing message contract; Deserialize must read exactly the layout Serialize writes.
 */
using Lidgren.Network;

namespace Gravity.ColorRoad
{
    public interface IMessage
    {
        void Serialize(NetBuffer buffer);
        void Deserialize(NetBuffer buffer);
    }
}
