/*
 * Makes the attached Button leave the match and return to the menu. The listener is added when the
 * button is enabled and removed when it is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CarSoccer
{
    public class LoadMenuButton : MonoBehaviour
    {
        void OnEnable()
        {
            GetComponent<Button>().onClick.AddListener(LoadMenu);
        }

        void OnDisable()
        {
            // Checks that the Button still exists before removing the listener, for example while
            // the object is being torn down.
            if (GetComponent<Button>())
                GetComponent<Button>().onClick.RemoveListener(LoadMenu);
        }

        static void LoadMenu()
        {
            GameManager.LoadMainMenuScene();
        }
    }
}
