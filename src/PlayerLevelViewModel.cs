/*
 * Declares a bindable view model holding a boolean event for an animator flag and a nested idle
 * state owned by it.
 */
using UnityEngine;
using Gravity.DataBinding;

public class PlayerLevelViewModel : BindableMonoBehaviour
{
    //Flag for animator parameter change
    BooleanEvent flyTrigger = new BooleanEvent();

    private class IdleState : State<PlayerLevelViewModel>
    {
        public IdleState(PlayerLevelViewModel owner, HierarchicalStateMachine hsm) : base(owner, hsm)
        {
        }
    }
}
