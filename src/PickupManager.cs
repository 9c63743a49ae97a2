/*
 * Keeps one pickup in play. While no pickup is in the static list, the master client waits 20
 * seconds and network-instantiates one at a random spawn point, checking again every 5 seconds.
 * Pickups join and leave the list through RegisterPickup and UnregisterPickup. A take request goes
 * as an RPC through the server to every client, and each client finds the pickup by view id and
 * calls OnTaken with the taker's player id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CarSoccer
{
    public class PickupManager : Photon.MonoBehaviour
    {
        public Transform[] SpawnPoints;

        static readonly List<BoostPickup> s_Pickups = new List<BoostPickup>();

        static PickupManager s_Instance;

        void Awake()
        {
            s_Instance = this;
        }

        public static void RegisterPickup(BoostPickup pickup)
        {
            s_Pickups.Add(pickup);
        }

        public static void UnregisterPickup(BoostPickup pickup)
        {
            if(null != s_Pickups)
                s_Pickups.Remove(pickup);
        }

        IEnumerator Start()
        {
            var waitShort = new WaitForSeconds(5);
            var wait = new WaitForSeconds(20);
            while(true)
            {
                if(PhotonNetwork.isMasterClient && s_Pickups.Count == 0)
                {
                    yield return wait;
                    Transform sp = SpawnPoints[Random.Range(0,SpawnPoints.Length)];
                    PhotonNetwork.InstantiateSceneObject("Pickup",sp.position,Quaternion.identity,0,null);
                }
                yield return waitShort;
            }
        }

        public static void TryTakePickup(int viewId)
        {
            // AllViaServer relays the call through the server to every client, sender included, so
            // all clients see takes in the same order.
            s_Instance.photonView.RPC("RpcTakePickup",PhotonTargets.AllViaServer,viewId,PhotonNetwork.player.ID);
        }

        [PunRPC]
        void RpcTakePickup(int viewId,int playerId)
        {
            var view = PhotonView.Find(viewId);
            if(null == view)
                return;
            view.GetComponent<BoostPickup>().OnTaken(playerId);
        }

        void OnDestroy()
        {
            // Only the registered instance clears the shared state, so destroying a second manager
            // leaves the live list alone.
            if(s_Instance != this)
                return;
            s_Instance = null;
            s_Pickups.Clear();
        }
    }
}
