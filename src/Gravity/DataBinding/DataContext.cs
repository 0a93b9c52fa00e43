using System.Collections.Generic;
using UnityEngine;

namespace Gravity.DataBinding
{
    /// <summary>
    /// Holds the source the bindings below it read: the BindingManager source named sourceName,
    /// or an item a CollectionBinding sets.
    /// </summary>
    public class DataContext : MonoBehaviour, IDataContext
    {
        public string sourceName;

        private object source;
        private List<IBinding> bindings = new List<IBinding>();

        public object Source
        {
            get { return source; }
            set
            {
                if (source == value)
                    return;

                foreach (var binding in bindings)
                    binding.Unbind();

                source = value;

                if (source != null)
                {
                    foreach (var binding in bindings)
                        binding.Bind(source);
                }
            }
        }

        void Update()
        {
            // Sources come and go with their scenes, so the named one is looked up each frame.
            if (!string.IsNullOrEmpty(sourceName))
                Source = BindingManager.Instance.GetSource(sourceName);
        }

        public void AddBinding(IBinding binding)
        {
            bindings.Add(binding);
            if (source != null)
                binding.Bind(source);
        }

        public void AddBinding(List<IBinding> bindings)
        {
            foreach (var binding in bindings)
                AddBinding(binding);
        }

        public void RemoveBinding(IBinding binding)
        {
            if (bindings.Remove(binding))
                binding.Unbind();
        }

        public void RemoveBinding(List<IBinding> bindings)
        {
            foreach (var binding in bindings)
                RemoveBinding(binding);
        }
    }
}
