/*
 * Plays a random impact clip at pitch 0.8 to 1 when the car hits something not tagged Ball faster
 * than 5 units per second.
 */
using UnityEngine;

namespace CarSoccer
{
    public class CarAudio : MonoBehaviour
    {
        public AudioClip[] CarImpactSounds;

        private AudioSource m_Source;

        private void Awake()
        {
            m_Source = GetComponent<AudioSource>();
        }

        private void OnCollisionEnter(Collision collision)
        {
            if(collision.gameObject.CompareTag("Ball"))
            {
                return;
            }

            // Compares squared relative speed with 25 so no square root is needed.
            if(collision.relativeVelocity.sqrMagnitude > 5.0f * 5.0f)
            {
                m_Source.clip = CarImpactSounds[Random.Range(0, CarImpactSounds.Length)];
                m_Source.pitch = Random.Range(0.8f, 1.0f);
                m_Source.Play();
            }
        }
    }
}
