// Plain stand-in for the Unity engine (UnityEngine.SphereCollider): radius times the largest scale.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;

        public Vector3 center { get; set; }

        internal override Vector3 Center { get { return transform.TransformPoint(center); } }

        internal override Vector3 Extents
        {
            get
            {
                Vector3 s = AbsScale(transform);
                float r = radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z));
                return new Vector3(r, r, r);
            }
        }
    }
}
