namespace Gravity.ColorRoad
{
    /// <summary>
    /// Base of the messages: bit n of dirtyFlags is set when the property with index n is
    /// assigned, and Serialize sends only the marked fields.
    /// </summary>
    public class MarkableObject
    {
        protected internal int dirtyFlags;

        protected void SetProperty<T>(ref T field, T value, int index)
        {
            field = value;
            dirtyFlags |= 1 << index;
        }
    }
}
