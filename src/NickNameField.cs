/*
 * Loads the saved nickname into the input field on enable and saves the field's text when SaveNick
 * is called.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CarSoccer
{
    public class NickNameField : Photon.MonoBehaviour
    {
        public void SaveNick()
        {
            Options.SetNick(GetComponent<InputField>().text);
        }

        void OnEnable()
        {
            GetComponent<InputField>().text = Options.NickName;
        }
    }
}
