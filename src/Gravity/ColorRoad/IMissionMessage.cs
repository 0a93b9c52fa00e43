namespace Gravity.ColorRoad
{
    /// <summary>
    /// The stored part of a goal, kept by Mission and LevelMission.
    /// </summary>
    public interface IMissionMessage
    {
        int MissionID { get; set; }
        MissionState State { get; set; }
        int CurrentValue { get; set; }
    }
}
