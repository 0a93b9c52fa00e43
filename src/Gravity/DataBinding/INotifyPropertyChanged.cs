/*
 * Change event carrying the sender and the changed property's name.
 */
using System;

namespace Gravity.DataBinding
{
    public interface INotifyPropertyChanged
    {
        event Action<object, string> PropertyChanged;
    }
}
