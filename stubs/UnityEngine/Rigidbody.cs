// Stand-in for Unity's Rigidbody: a point mass with unit inertia, stepped by Physics.Simulate.
namespace UnityEngine
{
    /// <summary>
    /// Unity's ForceMode also has Impulse, which this enum lacks, so code that names it does not
    /// build against this stub.
    /// </summary>
    public enum ForceMode { Force, Acceleration, VelocityChange }

    public class Rigidbody : Component
    {
        public float mass = 1f, drag, angularDrag = 0.05f;
        public bool useGravity = true;
        public Vector3 velocity, angularVelocity;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        Vector3 Change(Vector3 f, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: return f * (Time.fixedDeltaTime / mass);
                case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
                default: return f;
            }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { velocity += Change(force, mode); }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            var dv = Change(force, mode);
            velocity += dv;
            angularVelocity += Vector3.Cross(position - this.position, dv);
        }

        internal void Step(float dt)
        {
            if (useGravity) velocity += Physics.gravity * dt;
            velocity *= Mathf.Clamp01(1f - drag * dt);
            angularVelocity *= Mathf.Clamp01(1f - angularDrag * dt);
            // Unity's default maxAngularVelocity.
            if (angularVelocity.magnitude > 7f) angularVelocity = angularVelocity.normalized * 7f;
            transform.position += velocity * dt;
            float w = angularVelocity.magnitude;
            if (w > 0f) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * transform.rotation;
        }
    }
}
