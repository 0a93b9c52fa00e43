using System;

namespace Gravity.ExcelSerializer
{
    /// <summary>
    /// The column title of a field in the data sheets.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DisplayNameAttribute : Attribute
    {
        public DisplayNameAttribute(string name)
        {
        }
    }
}
