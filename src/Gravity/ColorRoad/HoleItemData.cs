namespace Gravity.ColorRoad
{
    /// <summary>
    /// A hole's look and speed at one level of one mode. ExpData is the total experience needed
    /// for the next level.
    /// </summary>
    public class HoleItemData
    {
        public LevelMode Mode;
        public int Level;
        public float HoleScale;
        public float MoveSpeed;
        public float CameraUpRate;
        public int ExpData;
        public int RewardExp;
    }
}
