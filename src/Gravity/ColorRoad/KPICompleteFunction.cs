/*
 * Comparison kinds, Never through Always, with implicit values zero to seven.
 */
namespace Gravity.ColorRoad
{
    public enum KPICompleteFunction
    {
        Never,
        Less,
        LessEqual,
        Greater,
        GreaterEqual,
        Equal,
        NotEqual,
        Always,
    }
}
