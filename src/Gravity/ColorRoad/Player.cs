namespace Gravity.ColorRoad
{
    /// <summary>
    /// The player record the local service keeps and saves.
    /// </summary>
    public class Player : PlayerMessage
    {
    }
}
