/// <summary>
/// Something monitored by type that can be shown or hidden.
/// </summary>
public interface IPositionMonitorTarget
{
    PositionMonitorTargetType MonitorType { get; }

    void ChangeVisibleState(bool flag);
}
