/*
 * Plays a random impact clip at a random pitch from 0.6 to 1 on each collision, restarting the
 * source.
 */
using UnityEngine;

namespace CarSoccer
{
	public class BallAudio : MonoBehaviour
	{
		public AudioClip[] ImpactSounds;

		private AudioSource m_Source;

		private void Awake()
		{
			m_Source = GetComponent<AudioSource>();
		}

		private void OnCollisionEnter(Collision collision)
		{
			m_Source.pitch = Random.Range(0.6f, 1.0f);
			m_Source.clip = ImpactSounds[Random.Range(0, ImpactSounds.Length)];
			m_Source.Play();
		}
	}
}
