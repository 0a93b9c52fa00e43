/*
 * Result enum with a single member, Success, equal to zero.
 */
namespace Gravity.ColorRoad
{
    public enum ServiceMailResult
    {
        Success,
    }
}
