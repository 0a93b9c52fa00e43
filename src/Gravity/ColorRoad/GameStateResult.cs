/*
 * Result enum with Success as its only and default value.
 */
namespace Gravity.ColorRoad
{
    public enum GameStateResult
    {
        Success,
    }
}
