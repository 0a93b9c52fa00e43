/// <summary>
/// Enum of two target kinds, Enemy and Tornado, valued 0 and 1.
/// </summary>
public enum PositionMonitorTargetType
{
    Enemy,
    Tornado,
}
