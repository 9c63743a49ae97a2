using UnityEngine;

namespace Photon
{
    /// <summary>
    /// Photon base class that caches the object's PhotonView.
    /// </summary>
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
		private PhotonView pvCache;
		
		/// <summary>
		/// Cache for the PhotonView on this object for quicker access (saves a GetComponent() call).
		/// </summary>
		public PhotonView photonView
		{ 
			get 
			{ 
				// Unity's null check also re-fetches the view after a cached one is destroyed.
				if (this.pvCache == null)
				{
					this.pvCache = PhotonView.Get(this);
				}
				return this.pvCache;
			}
		}
    }
}
