/// <summary>
/// Work started once, reporting its progress and completion.
/// </summary>
public interface ITask
{
    float Progress { get; }
    bool IsDone { get; }
    void StartTask();
}
