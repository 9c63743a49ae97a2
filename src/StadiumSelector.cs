/*
 * Once in a room, shows one stadium model picked with Unity's random generator and hides the rest.
 * Online, the generator is seeded from a hash of the room name, so all clients in one room pick
 * the same stadium.
 */
using UnityEngine;
using System.Collections;

namespace CarSoccer
{
    public class StadiumSelector : MonoBehaviour
    {
        public GameObject[] StadiumModels;

        IEnumerator Start()
        {
            while(!PhotonNetwork.inRoom)
                yield return null;
            if(!PhotonNetwork.offlineMode)
            {
                Random.InitState(System.Linq.Enumerable.Aggregate(PhotonNetwork.room.Name, 0, (h, c) => h * 31 + c));
            }
            int idx = Random.Range(0,StadiumModels.Length);
            for(int i = 0;i < StadiumModels.Length;++i)
            {
                StadiumModels[i].SetActive(i == idx);
            }
        }
    }
}
