/*
 * Shows a text message for a set time through a static call that targets the single live instance.
 * Calls made when no instance exists are ignored.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace CarSoccer
{
    public class MessageUI : Photon.MonoBehaviour
    {
        public Text Text;

        #region Properties

        static MessageUI s_Instance;

        #endregion

        void Awake()
        {
            Text.text = "";
            s_Instance = this;
        }

        void OnDestroy()
        {
            if (this == s_Instance)
                s_Instance = null;
        }

        public static void ShowMessage(string message, float duration)
        {
            if (s_Instance == null)
                return;
            s_Instance.StartCoroutine(s_Instance.ShowMessage(duration, message));
        }

        IEnumerator ShowMessage(float duration, string message)
        {
            Text.text = message;
            // WaitForSeconds uses scaled time, so a message stays up while offline pause sets the
            // time scale to 0.
            yield return new WaitForSeconds(duration);
            Text.text = "";
        }
    }
}
