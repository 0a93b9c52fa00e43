/*
 * Account request arguments holding only the device's ID string.
 */
namespace Gravity.ColorRoad
{
    public class AccountArgs
    {
        public string deviceID;
    }
}
