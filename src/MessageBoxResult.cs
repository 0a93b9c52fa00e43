public enum MessageBoxResult
{
    Yes,
    No,
    /// <summary>
    /// The box was left with the back button.
    /// </summary>
    Cancel
}
