/*
 * Runs the pre-game lobby screen in online play and hides itself at once in offline mode. A
 * coroutine shows a connecting panel until the client is in a room, then shows the player list. It
 * then loops between a waiting state while GameManager.TimeToStart is float.MaxValue and a
 * countdown refreshed every 0.2 seconds while the value is lower. Player join and leave callbacks
 * rebuild the list. Once the local car exists, Update stops the coroutines, hides the screen and
 * turns on the touch controls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WaitForSeconds = UnityEngine.WaitForSeconds;

namespace CarSoccer
{
    public class PreGameUI : Photon.MonoBehaviour
    {
        public PlayerListLineUI LineTemplate;
        public GameObject ConnectingGO;
        public GameObject PlayerListGO;
        public GameObject WaitingForPlayersText;
        public GameObject StartingText;
        public GameObject TouchControls;
        public GameObject CancelButton;

        readonly List<PlayerListLineUI> m_Lines = new List<PlayerListLineUI>();

        System.Collections.IEnumerator Start()
        {
            if(PhotonNetwork.offlineMode)
            {
                gameObject.SetActive(false);
                yield break;
            }
            TouchControls.SetActive(false);
            LineTemplate.gameObject.SetActive(false);
            ConnectingGO.SetActive(true);
            PlayerListGO.SetActive(false);
            StartingText.SetActive(false);
            while(!PhotonNetwork.inRoom)
                yield return null;
            ConnectingGO.SetActive(false);
            PlayerListGO.SetActive(true);
            RefreshList();
            while(true)
            {
                WaitingForPlayersText.SetActive(true);
                CancelButton.SetActive(true);
                StartingText.SetActive(false);
                // float.MaxValue means no start is scheduled; if TimeToStart goes back to it, the
                // outer loop shows the waiting state again.
                while(GameManager.TimeToStart == float.MaxValue)
                    yield return null;

                WaitingForPlayersText.SetActive(false);
                CancelButton.SetActive(false);
                StartingText.SetActive(true);
                var wait = new WaitForSeconds(0.2f);
                while(GameManager.TimeToStart < float.MaxValue)
                {
                    // CeilToInt rounds up, so 4.1 remaining seconds shows as 5 and the last second
                    // shows as 1.
                    StartingText.GetComponent<Text>().text = string.Format("Game starts in {0} sec",Mathf.CeilToInt(GameManager.TimeToStart));
                    yield return wait;
                }
                yield return null;
            }
        }

        void Update()
        {
            if(null != GameManager.Instance.MyCar)
            {
                StopAllCoroutines();
                // Update does not run on an inactive object, so this switch happens only once.
                gameObject.SetActive(false);
                TouchControls.SetActive(true);
            }
        }

        public void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
        {
            RefreshList();
        }

        public void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
        {
            RefreshList();
        }

        void RefreshList()
        {
            // The whole list is rebuilt from the current player list on every call instead of
            // being patched.
            foreach(PlayerListLineUI line in m_Lines)
            {
                Destroy(line.gameObject);
            }
            m_Lines.Clear();
            for(int i = 0;i < PhotonNetwork.playerList.Length;++i)
            {
                PhotonPlayer player = PhotonNetwork.playerList[i];
                var line = Instantiate(LineTemplate);
                // Clones sit beside the hidden template, and their scale is reset to one after
                // reparenting.
                line.transform.SetParent(LineTemplate.transform.parent);
                line.PlayerNameText.text = player.NickName;
                line.gameObject.SetActive(true);
                line.transform.localScale = Vector3.one;
                m_Lines.Add(line);
            }
        }
    }
}
