/*
 * Lets a view model set the filter and sort, then call Refresh.
 */
using System;

namespace Gravity.DataBinding
{
    public interface ICollectionView
    {
        Predicate<object> Filter { set; }
        Comparison<object> Sort { set; }
        void Refresh();
    }
}
