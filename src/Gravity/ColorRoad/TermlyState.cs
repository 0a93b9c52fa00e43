/*
 * Names three states, New, OnTime and OverTime; default(TermlyState) is New.
 */
namespace Gravity.ColorRoad
{
    public enum TermlyState
    {
        New,
        OnTime,
        OverTime,
    }
}
