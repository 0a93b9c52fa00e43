/*
 * Goal contract: receives KPIType events with values and reports completion.
 */
namespace Gravity.ColorRoad
{
    public interface IObjective
    {
        bool Completed { get; }
        object Tag { get; }
        void ReceiveEvent(KPIType type, int value);
        void OnComplete();
    }
}
