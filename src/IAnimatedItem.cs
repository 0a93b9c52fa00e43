/*
 * Gives access to an item's current Animator.
 */
using UnityEngine;

public interface IAnimatedItem
{
    Animator CurrentAnimator { get; }
}
