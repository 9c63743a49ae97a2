/*
 * Adds a velocity change to this rigidbody when a body with OtherTag hits it, along the first
 * contact normal.
 */
using UnityEngine;

namespace CarSoccer
{
    public class ApplyForceOnContact : Photon.MonoBehaviour
    {
        public string OtherTag = "Player";
        public float Multiplier = 2.0f;

        private bool m_Dirty;
        private Rigidbody m_Rigidbody;

        private void Awake()
        {
            m_Rigidbody = GetComponent<Rigidbody>();
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (!collision.rigidbody)
            {
                return;
            }

            if (!collision.rigidbody.CompareTag(OtherTag))
            {
                return;
            }

            // The push scales with the hitter's speed: a car at 20 units per second with
            // Multiplier 2 adds 40.
            var c = collision.contacts[0];
            var ballImpactDirection = c.normal;
            var otherRigidbody = collision.rigidbody;
            var force = ballImpactDirection * otherRigidbody.velocity.magnitude * Multiplier;

            m_Rigidbody.AddForce(force, ForceMode.VelocityChange);
        }
    }
}
