using System;

namespace Gravity.ColorRoad
{
    /// <summary>
    /// Gives the type a field is sent as when it differs from the field's own type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class MessagePropertyTypeAttribute : Attribute
    {
        public MessagePropertyTypeAttribute(Type type)
        {
        }
    }
}
