/// <summary>
/// Game modes known to the client: NomalGame, BattleGame and SoloGame.
/// </summary>
public enum GameType
{
    NomalGame,
    BattleGame,
    SoloGame,
}
