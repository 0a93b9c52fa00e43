/*
 * Process-wide registry mapping names to binding sources, built on first use through a nested
 * holder class.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gravity.DataBinding
{
    /// <summary>
    /// Binding sources by name; a DataContext finds its source here.
    /// </summary>
    public class BindingManager
    {
        private readonly Dictionary<string, object> sources = new Dictionary<string, object>();

        private static class Nested
        {
            /// <summary>
            /// The empty static constructor keeps Nested from being marked beforefieldinit, so the
            /// instance is created on first access to Instance.
            /// </summary>
            static Nested()
            {
            }

            internal static readonly BindingManager instance = new BindingManager();
        }

        public static BindingManager Instance
        {
            get
            {
                return Nested.instance;
            }
        }

        public void AddSource(object source, string sourceName)
        {
            // Adding under an existing name replaces its source.
            sources[sourceName] = source;
        }

        public void RemoveSource(object source)
        {
            // Names are copied to a list first because the dictionary cannot change while it is
            // enumerated; an object stored under several names loses all of them.
            foreach (var name in sources.Where(p => p.Value == source).Select(p => p.Key).ToList())
            {
                sources.Remove(name);
            }
        }

        public object GetSource(string sourceName)
        {
            object source;
            sources.TryGetValue(sourceName, out source);
            return source;
        }
    }
}
