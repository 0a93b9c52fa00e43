/// <summary>
/// Power-up choices; Nomal is what StartGameViewModel uses for no power-up.
/// </summary>
public enum PowerUpType
{
    Nomal,
    ScaleUp,
    SpeedUp,
}
