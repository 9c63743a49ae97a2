/*
 * Holds a static handle to the ball and manages its network ownership. TakeOver forces local
 * physics control and requests ownership. Update releases that forced control once the owner
 * differs from the one seen at request time. LateUpdate passes each owner change to RigidbodySync
 * with the new owner's time offset. Offline, collisions record the view id of the last object to
 * touch the ball.
 */
using System.Collections;
using UnityEngine;

namespace CarSoccer
{
	public class BallTakeover : Photon.MonoBehaviour
	{
		/// <summary>
		/// Stays int.MinValue until something with a PhotonView touches the ball offline.
		/// </summary>
		public static int LastTouchViewIdOffline { get; private set; } = int.MinValue;
		public static BallTakeover Instance;

		private RigidbodySync m_BallRigidbodySync;
		private int m_LastOwnerId;

		private void Awake()
		{
			Instance = this;
		}

		private void OnDestroy()
		{
			if(this == Instance)
			{
				Instance = null;
			}
		}

		IEnumerator Start()
		{
			// The sync component is fetched only after the game starts, so TakeOver returns early
			// before then.
			while (!GameManager.GameStarted)
			{
				yield return null;
			}

			m_LastOwnerId = photonView.ownerId;
			m_BallRigidbodySync = GetComponent<RigidbodySync>();
		}

		int m_OwnerBeforeRequestId = int.MinValue;
		public void TakeOver()
		{
			if(m_BallRigidbodySync == null)
			{
				return;
			}

			if(photonView.ownerId == PhotonNetwork.player.ID)//if mine, skip
			{
				return;
			}

			m_BallRigidbodySync.ForceLocalControl = true;
			m_OwnerBeforeRequestId = photonView.ownerId;
			photonView.RequestOwnership();
		}

		private void Update()
		{
			// int.MinValue means no ownership request is pending.
			if (m_OwnerBeforeRequestId != int.MinValue && m_OwnerBeforeRequestId != photonView.ownerId)
			{
				if (m_BallRigidbodySync == null)
				{
					return;
				}

				m_BallRigidbodySync.ForceLocalControl = false;
				m_OwnerBeforeRequestId = photonView.ownerId;
			}
		}

		private void LateUpdate()
		{
			if (m_LastOwnerId != photonView.ownerId)
			{
				Debug.Log($"owner changed from: {m_LastOwnerId} to {photonView.ownerId}");
				// Offset is set before OnOwnerChanged so the sync uses the new owner's value.
				m_BallRigidbodySync.LocalTimeOffset = CarController.GetLocalTimeOffset(photonView.ownerId);
				m_BallRigidbodySync.OnOwnerChanged();
			}

			m_LastOwnerId = photonView.ownerId;
		}

		private void OnCollisionEnter(Collision collision)
		{
			if (!PhotonNetwork.offlineMode)
			{
				return;
			}

			var pv = collision.collider.GetComponentInParent<PhotonView>();
			if (pv != null)
			{
				LastTouchViewIdOffline = pv.viewID;
			}
		}
	}
}
