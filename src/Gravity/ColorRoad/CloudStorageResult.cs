/*
 * Outcome of a cloud storage call; Success is the only value.
 */
namespace Gravity.ColorRoad
{
    public enum CloudStorageResult
    {
        Success,
    }
}
