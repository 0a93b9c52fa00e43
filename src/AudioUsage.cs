/// <summary>
/// Audio groups for common, in-game and main-menu use.
/// </summary>
public enum AudioUsage
{
    Common,
    InGameAudio,
    MainMenuAudio,
}
