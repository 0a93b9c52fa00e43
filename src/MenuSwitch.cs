/// <summary>
/// The in-match overlay shown by GameMenuViewModel.
/// </summary>
public enum MenuSwitch
{
    None,
    DeathMenu,
    ReadyMenu,
    AlarmMenu,
    GameOverMenu,
    WinnerEffect,
}
