/*
 * Device platform values, carried in PlatformInfo when the client reports its platform.
 */
namespace Gravity.ColorRoad
{
    public enum DevicePlatform
    {
        iOS,
        Android,
    }
}
