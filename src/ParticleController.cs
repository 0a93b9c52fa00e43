/*
 * Lets any code play the unlock-assets particle effect through a lazily found singleton.
 */
using UnityEngine;

public class ParticleController : MonoBehaviour
{
    public ParticleSystem unlockAssetsFx;

    private static ParticleController instance;
    public static ParticleController Instance
    {
        get
        {
            // Unity's overloaded bool check also treats a destroyed instance as missing.
            if (!instance)
            {
                instance = FindObjectOfType(typeof(ParticleController)) as ParticleController;
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    public void PlayUnlockAssetsfx()
    {
        unlockAssetsFx.Play();
    }
}
