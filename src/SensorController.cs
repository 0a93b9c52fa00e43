/*
 * Relays the trigger callbacks of this object's collider to three events, passing the other
 * collider on, so other components can react to contacts without a collider of their own.
 */
using System;
using UnityEngine;

/// <summary>
/// Passes the trigger messages of its collider on to whoever listens.
/// </summary>
public class SensorController : MonoBehaviour
{
    public event Action<Collider> TriggerEnter;
    public event Action<Collider> TriggerExit;
    public event Action<Collider> TriggerStay;

    void OnTriggerEnter(Collider other)
    {
        if (TriggerEnter != null)
        {
            TriggerEnter(other);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (TriggerExit != null)
        {
            TriggerExit(other);
        }
    }

    /// <summary>
    /// Unity calls this on every physics step while the other collider stays inside, so its
    /// listeners run often.
    /// </summary>
    void OnTriggerStay(Collider other)
    {
        if (TriggerStay != null)
        {
            TriggerStay(other);
        }
    }
}
