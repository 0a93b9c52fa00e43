/*
 * Extends Collection<T> by overriding its four mutation hooks. Add, Insert, the indexer setter,
 * Remove, RemoveAt and Clear each raise the change event after the base call has applied the
 * change.
 */
using System;
using System.Collections.ObjectModel;

namespace Gravity.DataBinding
{
    /// <summary>
    /// A list that raises PropertyChanged with "Item[]" whenever its items change, so a
    /// CollectionBinding can follow it.
    /// </summary>
    public class ObservableList<T> : Collection<T>, INotifyPropertyChanged
    {
        public event Action<object, string> PropertyChanged;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            NotifyChanged();
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            NotifyChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            NotifyChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            NotifyChanged();
        }

        void NotifyChanged()
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, "Item[]");
        }
    }
}
