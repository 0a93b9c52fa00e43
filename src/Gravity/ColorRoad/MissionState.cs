/*
 * State of a goal as IMissionMessage stores it: Process or Completed.
 */
namespace Gravity.ColorRoad
{
    public enum MissionState
    {
        Process,
        Completed,
    }
}
