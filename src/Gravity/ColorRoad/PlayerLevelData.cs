namespace Gravity.ColorRoad
{
    /// <summary>
    /// Experience is what it costs to leave this level.
    /// </summary>
    public class PlayerLevelData
    {
        public int Level;
        public int Experience;
    }
}
