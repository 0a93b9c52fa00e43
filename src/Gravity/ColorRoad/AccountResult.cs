/*
 * Outcome of an account request: success or an invalid username.
 */
namespace Gravity.ColorRoad
{
    public enum AccountResult
    {
        Success,
        InvalidUsername,
    }
}
