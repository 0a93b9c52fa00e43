namespace Gravity.ColorRoad
{
    /// <summary>
    /// Body of a system event push; no field of it is read yet.
    /// </summary>
    public class SystemEventMessage
    {
    }
}
