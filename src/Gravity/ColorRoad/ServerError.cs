/*
 * Error enum whose only member, Unknown, is also its default value.
 */
namespace Gravity.ColorRoad
{
    public enum ServerError
    {
        Unknown,
    }
}
