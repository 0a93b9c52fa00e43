/*
 * Receives a GameObject handed back to the pool as free.
 */
using UnityEngine;

public interface IObjectPool
{
    void SetFreeObject(GameObject obj);
}
