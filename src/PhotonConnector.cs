/*
 * Moves the client from startup into a multiplayer room. A coroutine sets send rates and the
 * nickname, and connects unless in offline mode. It waits for the connection and the lobby, then
 * asks to join any room sized by PlayerCount. Photon callbacks send connection failures to the
 * error scene. A failed random join falls back to creating a new room with the same player limit.
 */
using UnityEngine;
using System.Collections;

namespace CarSoccer
{
    public class PhotonConnector:MonoBehaviour
    {
        public static byte PlayerCount { get; set; }

        IEnumerator Start()
        {
            PhotonNetwork.sendRate = 10;
            PhotonNetwork.sendRateOnSerialize = 10;
            PhotonNetwork.player.NickName = Options.NickName;

            if(!PhotonNetwork.offlineMode)
                PhotonNetwork.ConnectUsingSettings("1.0");
            Debug.Log("connecting");
            while(!PhotonNetwork.connected && !PhotonNetwork.offlineMode)
                yield return null;
            Debug.Log("joining lobby");
            while(!PhotonNetwork.insideLobby && !PhotonNetwork.offlineMode)
                yield return null;
            Debug.Log("joining random room");
            // PlayerCount is passed as the expected maximum players, so only rooms of that size
            // match; a miss arrives as OnPhotonRandomJoinFailed, which creates a room instead.
            PhotonNetwork.JoinRandomRoom(null,PlayerCount);
            while(!PhotonNetwork.inRoom)
                yield return null;
            Debug.Log("in room");
        }

        public void OnPhotonCreateRoomFailed(object[] codeAndMsg)
        {
            Debug.LogError("failed to create room");
            GameManager.LoadErrorScene();
        }

        public void OnFailedToConnectToPhoton(DisconnectCause cause)
        {
            GameManager.LoadErrorScene();
        }

        public void OnConnectionFail(DisconnectCause cause)
        {
            GameManager.LoadErrorScene();
        }

        public void OnPhotonMaxCccuReached()
        {
            GameManager.LoadErrorScene();
        }

        public void OnPhotonRandomJoinFailed(object[] codeAndMsg)
        {
            Debug.Log("random join failed");
            CreateRoom();
        }

        static void CreateRoom()
        {
            Debug.Log("creating room");
            PhotonNetwork.CreateRoom(null,new RoomOptions {MaxPlayers = PlayerCount},null);
        }
    }
}
