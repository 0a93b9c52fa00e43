/*
 * Where bindings register, singly or as a list, to follow a shared source.
 */
using System.Collections.Generic;

namespace Gravity.DataBinding
{
    public interface IDataContext
    {
        void AddBinding(IBinding binding);
        void AddBinding(List<IBinding> bindings);
        void RemoveBinding(IBinding binding);
        void RemoveBinding(List<IBinding> bindings);
    }
}
