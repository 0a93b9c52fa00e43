/*
 * Result enum holding one member, Success, which is its default.
 */
namespace Gravity.ColorRoad
{
    public enum MissionResult
    {
        Success,
    }
}
