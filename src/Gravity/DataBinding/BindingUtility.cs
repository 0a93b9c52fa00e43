using UnityEngine;

namespace Gravity.DataBinding
{
    public static class BindingUtility
    {
        /// <summary>
        /// The nearest DataContext on start or above it; null when there is none.
        /// </summary>
        public static IDataContext FindDataContext(Transform start)
        {
            for (var t = start; t != null; t = t.parent)
            {
                var dataContext = t.GetComponent<DataContext>();
                if (dataContext != null)
                    return dataContext;
            }

            return null;
        }
    }
}
