// Stand-in for Unity's contact and query results: Collision, ContactPoint, RaycastHit.
namespace UnityEngine
{
    /// <summary>
    /// Only a normal; Unity's also has point.
    /// </summary>
    public struct ContactPoint
    {
        public Vector3 normal;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public Collider collider;
    }

    public class Collision
    {
        public Collider collider;
        public Vector3 relativeVelocity;
        public ContactPoint[] contacts;
        public Rigidbody rigidbody { get { return collider.m_Body; } }
        public Transform transform { get { return rigidbody != null ? rigidbody.transform : collider.transform; } }
        public GameObject gameObject { get { return transform.gameObject; } }
    }
}
