/*
 * Makes Times copies of Object in Awake under the same parent, resetting each copy's scale to one.
 */
using UnityEngine;

namespace CarSoccer
{
	public class CloneObject : Photon.MonoBehaviour
	{
		public GameObject Object;
		public int Times;

		void Awake()
		{
			for (int i = 0; i < Times; i++)
			{
				var go = Instantiate(Object);
				go.transform.SetParent(Object.transform.parent);
				go.transform.localScale = Vector3.one;
			}
		}
	}
}
