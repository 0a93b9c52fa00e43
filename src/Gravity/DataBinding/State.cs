/*
 * Base for states, keeping the owning object and its machine for subclasses.
 */
namespace Gravity.DataBinding
{
    public class State<TOwner>
    {
        protected TOwner owner;
        protected HierarchicalStateMachine hsm;

        public State(TOwner owner, HierarchicalStateMachine hsm)
        {
            this.owner = owner;
            this.hsm = hsm;
        }
    }
}
