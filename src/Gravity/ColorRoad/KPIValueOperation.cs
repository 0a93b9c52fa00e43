/*
 * Value update modes, numbered zero to two in declaration order.
 */
namespace Gravity.ColorRoad
{
    public enum KPIValueOperation
    {
        Add,
        Overwrite,
        OverTop,
    }
}
