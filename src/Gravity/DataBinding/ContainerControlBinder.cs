using UnityEngine;

namespace Gravity.DataBinding
{
    /// <summary>
    /// A list view as a designer places one: a view per item of the list at sourcePath, cloned from
    /// itemPrefab under container and destroyed when its item goes. With collectionViewPath set,
    /// it hands its CollectionView to that property of the source.
    /// </summary>
    public class ContainerControlBinder : MonoBehaviour, IViewFactory
    {
        public string sourcePath;
        public string collectionViewPath;
        public GameObject itemPrefab;
        public Transform container;

        CollectionBinding binding;
        IDataContext dataContext;
        object handedSource;
        CollectionView handedView;

        void Start()
        {
            binding = new CollectionBinding(sourcePath, this);
            dataContext = BindingUtility.FindDataContext(transform);
            dataContext.AddBinding(binding);
        }

        void Update()
        {
            var source = ((DataContext)dataContext).Source;
            if (string.IsNullOrEmpty(collectionViewPath) || source == null)
                return;
            if (source != handedSource || binding.View != handedView)
            {
                handedSource = source;
                handedView = binding.View;
                source.GetType().GetProperty(collectionViewPath).SetValue(source, handedView);
            }
        }

        void OnDestroy()
        {
            if (dataContext != null)
                dataContext.RemoveBinding(binding);
        }

        public GameObject CreateViewItem()
        {
            return Instantiate(itemPrefab, container);
        }

        public void ReleaseViewItem(GameObject viewItem)
        {
            Destroy(viewItem);
        }
    }
}
