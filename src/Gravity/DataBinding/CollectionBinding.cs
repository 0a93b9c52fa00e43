/*
 * Follows two levels of change. A change to the source property named by the path's first segment
 * swaps in a new list, and the list's own PropertyChanged refreshes the CollectionView. Each
 * refresh runs UpdateViews, which compares the shown items with the views dictionary. It releases
 * the views of items that are gone and creates views for new items through the factory. It then
 * moves every view to last sibling, so the sibling order matches the view's order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Gravity.DataBinding
{
    /// <summary>
    /// Keeps one view per item of the list at sourcePath, made by the factory, in the list's order.
    /// Each view's DataContext gets its item. Only the items of View (filter, sort) are shown.
    /// </summary>
    public class CollectionBinding : IBinding
    {
        private readonly string sourcePath;
        private readonly string sourceProperty;
        private readonly IViewFactory factory;
        private object source;
        private IEnumerable list;
        private CollectionView view;
        /// <summary>
        /// Keyed by item, so equal items in the list share one view; equality is the item's own
        /// Equals.
        /// </summary>
        private Dictionary<object, GameObject> views = new Dictionary<object, GameObject>();

        public CollectionBinding(string sourcePath, IViewFactory factory)
        {
            this.sourcePath = sourcePath;
            this.sourceProperty = sourcePath.Split('.')[0];
            this.factory = factory;
        }

        /// <summary>
        /// The collection view over the bound list, for a view to hand to its view model.
        /// </summary>
        public CollectionView View
        {
            get { return view; }
        }

        public void Bind(object source)
        {
            Unbind();
            this.source = source;

            var notify = source as INotifyPropertyChanged;
            if (notify != null)
                notify.PropertyChanged += OnSourceChanged;

            SetList(Utility.GetPropertyValue(source, sourcePath) as IEnumerable);
        }

        public void Unbind()
        {
            var notify = source as INotifyPropertyChanged;
            if (notify != null)
                notify.PropertyChanged -= OnSourceChanged;

            source = null;
            SetList(null);
        }

        void OnSourceChanged(object sender, string propertyName)
        {
            if (propertyName == sourceProperty)
                SetList(Utility.GetPropertyValue(source, sourcePath) as IEnumerable);
        }

        void SetList(IEnumerable newList)
        {
            // Setting the same list again keeps its subscription and views as they are; only a
            // different list or null resets them.
            if (newList == list)
                return;

            var notify = list as INotifyPropertyChanged;
            if (notify != null)
                notify.PropertyChanged -= OnListChanged;

            list = newList;
            // A new CollectionView starts with no Filter or Sort, so any set on the old view are
            // gone once the list is replaced.
            view = null;

            notify = list as INotifyPropertyChanged;
            if (notify != null)
                notify.PropertyChanged += OnListChanged;

            if (list != null)
            {
                view = new CollectionView(list);
                view.Refreshed += UpdateViews;
            }

            // Called directly because the new view's constructor refreshed before Refreshed had a
            // handler; with a null list this releases everything.
            UpdateViews();
        }

        void OnListChanged(object sender, string propertyName)
        {
            view.Refresh();
        }

        void UpdateViews()
        {
            // With no list, the empty item set makes the first loop release every view.
            var items = view != null ? view.Items : new List<object>();

            foreach (var pair in new List<KeyValuePair<object, GameObject>>(views))
            {
                if (!items.Contains(pair.Key))
                {
                    views.Remove(pair.Key);
                    factory.ReleaseViewItem(pair.Value);
                }
            }

            foreach (var item in items)
            {
                GameObject viewItem;
                if (!views.TryGetValue(item, out viewItem))
                {
                    viewItem = factory.CreateViewItem();
                    views.Add(item, viewItem);

                    var dataContext = viewItem.GetComponent<DataContext>();
                    if (dataContext != null)
                        dataContext.Source = item;
                }

                // Example: items [A, B] shown after [B, A] end with A, then B, as the last two
                // children.
                viewItem.transform.SetAsLastSibling();
            }
        }
    }
}
