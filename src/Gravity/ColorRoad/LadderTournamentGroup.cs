/*
 * Enum with no named members; only its default zero exists.
 */
namespace Gravity.ColorRoad
{
    public enum LadderTournamentGroup
    {
    }
}
