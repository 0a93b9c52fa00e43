/*
 * Contract for objects that carry a settable integer InstanceID.
 */
namespace Gravity.ColorRoad
{
    public interface INetworkObject
    {
        int InstanceID { get; set; }
    }
}
