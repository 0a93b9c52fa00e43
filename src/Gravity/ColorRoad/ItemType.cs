/*
 * Item kinds, used by RewardItemData and by the unlock and claim requests.
 */
namespace Gravity.ColorRoad
{
    public enum ItemType
    {
        Avatar,
        SceneAssets,
        GameScene,
        Building,
        Car,
        Equipment,
        Person,
        Currency,
    }
}
