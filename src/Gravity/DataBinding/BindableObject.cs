/*
 * Plain-object twin of BindableMonoBehaviour: raises PropertyChanged with itself as sender and the
 * changed property's name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Gravity.DataBinding
{
    public class BindableObject : INotifyPropertyChanged
    {
        public event Action<object, string> PropertyChanged;

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;

            storage = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            // Reads the event into a local, so a handler removed between the null test and the
            // call cannot leave a null to invoke.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, propertyName);
        }
    }
}
