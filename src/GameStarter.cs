/*
 * Menu entry points. Each one sets up the network mode and match size, then loads the main scene,
 * where GameManager takes over. Single player disconnects first and switches to offline mode with
 * a bot count; multiplayer stays online with a player count.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CarSoccer
{
    public class GameStarter : MonoBehaviour
    {
        public void StartSinglePlayer(int opponentBotCount)
        {
            PhotonNetwork.Disconnect();
            GameManager.OpponentBotCount = opponentBotCount;
            PhotonNetwork.offlineMode = true;
            LoadMainScene();
        }

        public void StartMultiplayer(int playerCount)
        {
            PhotonNetwork.offlineMode = false;
            PhotonConnector.PlayerCount = (byte) playerCount;
            LoadMainScene();
        }

        static void LoadMainScene()
        {
            SceneManager.LoadScene("MainScene");
        }
    }
}
