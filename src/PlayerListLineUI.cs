/*
 * Holds the text field that PreGameUI fills with one player's nickname per list row.
 */
using UnityEngine.UI;

namespace CarSoccer
{
    public class PlayerListLineUI : Photon.MonoBehaviour
    {
        public Text PlayerNameText;
    }
}
