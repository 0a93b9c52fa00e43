using UnityEngine;

namespace Gravity.DataBinding
{
    /// <summary>
    /// Binds a value of the nearest DataContext's source to a property of target (this object
    /// when target is not set), as a Text or Image binder on a view would.
    /// </summary>
    public class PropertyBinder : MonoBehaviour
    {
        public string sourcePath;
        public Object target;
        public string targetProperty;

        IBinding binding;
        IDataContext dataContext;

        void Start()
        {
            binding = new Binding(sourcePath, target ? target : gameObject, targetProperty);
            dataContext = BindingUtility.FindDataContext(transform);
            dataContext.AddBinding(binding);
        }

        void OnDestroy()
        {
            if (dataContext != null)
                dataContext.RemoveBinding(binding);
        }
    }
}
