using System;

namespace Gravity.ColorRoad
{
    /// <summary>
    /// Marks a message class whose Serialize, Deserialize and notifying properties follow the
    /// generated pattern.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MessageCodeGenerationAttribute : Attribute
    {
        public MessageCodeGenerationAttribute(bool serialize, bool notify)
        {
        }
    }
}
