namespace Gravity.ColorRoad
{
    /// <summary>
    /// A goal with stages: the current stage completes before the goal as a whole.
    /// </summary>
    public interface ILevelObjective : IObjective
    {
        bool CurrentLevelCompleted { get; }
        void OnCurrentComplete();
    }
}
