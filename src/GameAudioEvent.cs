/// <summary>
/// Each name is the name of a child AudioSource of GameAudioManager.
/// </summary>
public enum GameAudioEvent
{
    UnlockStory,
}
