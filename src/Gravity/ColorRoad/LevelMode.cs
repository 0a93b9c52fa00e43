/*
 * Game modes; HoleItemData rows and GetHoleData select by this value.
 */
namespace Gravity.ColorRoad
{
    public enum LevelMode
    {
        Normal,
        Solo,
        BattleRoyale,
    }
}
