/*
 * The first spawn point to wake caches every spawn point in the scene in All, and destroying any
 * one of them clears the cache.
 */
using UnityEngine;

namespace CarSoccer
{
	public class SpawnPoint : MonoBehaviour
	{
		public int Id;

		public Team Team;

        void Awake()
        {
            if(null == All)
                All = FindObjectsOfType<SpawnPoint>();
        }

        void OnDestroy()
        {
            All = null;
        }

        public static SpawnPoint[] All { get; private set; }
	}
}
