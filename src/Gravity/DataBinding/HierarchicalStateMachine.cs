/*
 * An empty class; State holds a reference to one.
 */
namespace Gravity.DataBinding
{
    public class HierarchicalStateMachine
    {
    }
}
