/*
 * Freezes game time and audio while the pause menu is shown, but only offline; an online match
 * keeps running.
 */
using UnityEngine;

namespace CarSoccer
{
    public class PauseMenu : MonoBehaviour
    {
        void OnEnable()
        {
            if (!PhotonNetwork.offlineMode)
                return;
            Time.timeScale = 0;
            AudioListener.pause = true;
        }

        void OnDisable()
        {
            if (!PhotonNetwork.offlineMode)
                return;
            Time.timeScale = 1;
            AudioListener.pause = false;
        }
    }
}
