/*
 * Forwards a nitro fill value to an image. The nitro button is shown only while this component is
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CarSoccer
{
    public class NitroUI : MonoBehaviour
    {
        public Image NitroFill;
        public GameObject NitroButton;

        public float FillAmount
        {
            set { NitroFill.fillAmount = value; }
        }

        void OnEnable()
        {
            if (NitroButton)
                NitroButton.SetActive(true);
        }

        void OnDisable()
        {
            if (NitroButton)
                NitroButton.SetActive(false);
        }
    }
}
