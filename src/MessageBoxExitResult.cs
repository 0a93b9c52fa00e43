/// <summary>
/// Result of PhysicExitCurrentMessageBox: no box was open, or the current box was handled.
/// </summary>
public enum MessageBoxExitResult
{
    NoMessageBox,
    Closed
}
