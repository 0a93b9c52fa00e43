/*
 * Result enum whose single member, Success, has value zero.
 */
namespace Gravity.ColorRoad
{
    public enum MailResult
    {
        Success,
    }
}
