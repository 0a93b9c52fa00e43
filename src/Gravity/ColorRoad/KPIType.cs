/*
 * Kinds of event an IObjective receives through ReceiveEvent.
 */
namespace Gravity.ColorRoad
{
    public enum KPIType
    {
        ViewRewardVideo,
    }
}
