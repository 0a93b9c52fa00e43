/*
 * Login outcome codes: Success is zero and InvalidLoginToken is one.
 */
namespace Gravity.ColorRoad
{
    public enum LoginResult
    {
        Success,
        InvalidLoginToken,
    }
}
