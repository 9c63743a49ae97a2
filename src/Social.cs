/*
 * Each of the four public methods opens one fixed external address with Application.OpenURL,
 * leaving the platform to choose the handler.
 */
using UnityEngine;

namespace CarSoccer
{
    public class Social : MonoBehaviour
    {
        public void OpenGPlus()
        {
            Application.OpenURL("https://plus.google.com/communities/000000000000000000000");
        }

        public void OpenMoreGames()
        {
            Application.OpenURL("market://search?q=pub:Example-Studio");
        }

        public void OpenFacebook()
        {
            Application.OpenURL("https://www.facebook.com/examplestudio/");
        }

        public void OpenYoutube()
        {
            Application.OpenURL("https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID/");
        }
    }
}
