/*
 * Turns a boost item into a pickup that registers with PickupManager for its lifetime. Only the
 * client owning the touching car acts on the trigger. Offline, that client grants boost and
 * destroys the item directly; online, it asks PickupManager to take it by view id. OnTaken then
 * hides the item, grants boost if the given player is local, and destroys it on the owning client.
 */
using UnityEngine;

namespace CarSoccer
{
    public class BoostPickup : Photon.MonoBehaviour
    {
        private bool m_IsTaken;

        private void Awake()
        {
            PickupManager.RegisterPickup(this);
        }

        private void OnDestroy()
        {
            PickupManager.UnregisterPickup(this);
        }

        private void OnTriggerEnter(Collider other)
        {
            var car = other.GetComponentInParent<CarController>();
            if (car == null)
            {
                return;
            }

            if (!car.IsMine)
            {
                return;
            }

            if (PhotonNetwork.offlineMode)
            {
                AddBoost(car.gameObject);
                PhotonNetwork.Destroy(gameObject);
                return;
            }

            TryPickup();
        }

        private void TryPickup()
        {
            PickupManager.TryTakePickup(photonView.viewID);
        }

        public void OnTaken(int playerId)
        {
            // Makes OnTaken act only once, even if it is called again.
            if(m_IsTaken)
            {
                return;
            }

            // Hides renderers and colliders at once, so the item is gone on clients that do not
            // own it and so do not destroy it.
            Hide();

            if (playerId == PhotonNetwork.player.ID && GameManager.Instance.MyCar != null)
            {
                AddBoost(GameManager.Instance.MyCar);
            }

            if (photonView.isMine)
            {
                Destroy(gameObject);
            }

            m_IsTaken = true;
        }

        private static void AddBoost(GameObject car)
        {
            // Grants 3 seconds of boost; CarBoost clamps its store at 3.
            car.GetComponent<CarBoost>().AddBoost(3.0f);
        }

        private void Hide()
        {
            var renderers = GetComponentsInChildren<Renderer>();
            foreach(var i in renderers)
            {
                i.enabled = false;
            }

            var colliders = GetComponentsInChildren<Collider>();
            foreach(var i in colliders)
            {
                i.enabled = false;
            }
        }
    }
}
