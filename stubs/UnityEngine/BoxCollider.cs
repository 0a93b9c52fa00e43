// Plain stand-in for the Unity engine (UnityEngine.BoxCollider): size times scale, axis-aligned.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;

        public Vector3 center { get; set; }

        internal override Vector3 Center { get { return transform.TransformPoint(center); } }

        internal override Vector3 Extents { get { return Vector3.Scale(size, AbsScale(transform)) * 0.5f; } }
    }
}
