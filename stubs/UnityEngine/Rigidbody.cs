// Plain stand-in for the Unity engine (UnityEngine.Rigidbody): a state holder, no simulation.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }

        public bool useGravity { get; set; } = true;
    }
}
