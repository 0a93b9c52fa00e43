/*
 * Rebuilds Items from the source on each Refresh: it filters, then sorts, then raises Refreshed.
 * Changing Filter or Sort has no effect until Refresh is called again.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Gravity.DataBinding
{
    /// <summary>
    /// The items of a list that pass Filter, in Sort order, as of the last Refresh.
    /// </summary>
    public class CollectionView : ICollectionView
    {
        private readonly IEnumerable source;
        private readonly List<object> items = new List<object>();

        public event Action Refreshed;

        public CollectionView(IEnumerable source)
        {
            this.source = source;
            // Fills Items at once; Refreshed has no listener yet, so nobody hears this first pass.
            Refresh();
        }

        public Predicate<object> Filter { get; set; }

        public Comparison<object> Sort { get; set; }

        public List<object> Items
        {
            get { return items; }
        }

        public void Refresh()
        {
            items.Clear();
            foreach (var item in source)
            {
                if (Filter == null || Filter(item))
                    items.Add(item);
            }

            if (Sort != null)
                items.Sort(Sort);

            if (Refreshed != null)
                Refreshed();
        }
    }
}
