namespace Gravity.ColorRoad
{
    /// <summary>
    /// Body of the refresh-termly-state reply; no field of it is read yet.
    /// </summary>
    public class ItemListMessage
    {
    }
}
