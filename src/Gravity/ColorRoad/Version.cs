namespace Gravity.ColorRoad
{
    /// <summary>
    /// The content of Version.json beside the saves.
    /// </summary>
    public class Version
    {
        public string saveVersion;
    }
}
