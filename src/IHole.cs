/*
 * A hole's position and whether it is dead.
 */
using UnityEngine;

public interface IHole
{
    Vector3 TargetPosition { get; }

    bool IsDead { get; }
}
