/*
 * Client platform record; RemoteServerService sends it as one JSON string.
 */
namespace Gravity.ColorRoad
{
    public class PlatformInfo
    {
        public DevicePlatform devicePlatform;
    }
}
