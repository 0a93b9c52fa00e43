/*
 * Creates and releases the GameObjects that show collection items.
 */
using UnityEngine;

namespace Gravity.DataBinding
{
    public interface IViewFactory
    {
        GameObject CreateViewItem();
        void ReleaseViewItem(GameObject viewItem);
    }
}
