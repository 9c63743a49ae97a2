/*
 * Runs one car soccer match over Photon. The master client waits for a full room, assigns teams
 * and spawn points, and publishes start, end and score values as room custom properties that
 * clients read. Start drives the lobby phase. After that, each round is a reset sent by RPC with a
 * network start time, and WaitAndRestart uses it to rebuild the ball, cars and bots and count down
 * to kickoff. Online goals reach the score through a compare-and-swap property write and offline
 * goals through a direct write; both paths end in OnGoal, which schedules the next round.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Random = UnityEngine.Random;

namespace CarSoccer
{
    public class GameManager : Photon.MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy only by the instance that holds it, so static
        /// accessors such as TimeToEnd need a live GameManager.
        /// </summary>
        public static GameManager Instance;

        bool m_DebugForceStart;
        double m_EndTime;
        SpawnPoint m_MySpawnPoint;
        float m_TimeWithEnoughPlayers;
        float m_LastTimeToEnd;

        public enum Status
        {
            Connecting = 0,
            WaitingForPlayers = 1,
            Running = 2,
            Finished = 3,
            UnbalancedTeams = 4,
            Disconnected = 5
        }

        /// <summary>
        /// Yields the per-player stats that InitStats fills at each kickoff and UpdateStats counts
        /// on each goal.
        /// </summary>
        public IEnumerable<PlayerInfo> GetStats()
        {
            foreach (string n in m_StatsByPlayerName.Keys)
                yield return m_StatsByPlayerName[n];
        }

        #region Properties

        /// <summary>
        /// Seconds until the lobby countdown ends, from the absolute network time stored in "pt".
        /// For example, pt 105.0 at network time 102.5 gives 2.5. A pt of 0, a missing key or being
        /// outside a room all give float.MaxValue, so the countdown reads as not running.
        /// </summary>
        public static float TimeToStart
        {
            get
            {
                if (!PhotonNetwork.inRoom)
                    return float.MaxValue;
                if (!PhotonNetwork.room.CustomProperties.ContainsKey("pt"))
                    return float.MaxValue;
                var time = (double)PhotonNetwork.room.CustomProperties["pt"];
                return time == 0 ?
                    float.MaxValue :
                    Mathf.Max(0, (float)(time - PhotonNetwork.time));
            }
        }

        /// <summary>
        /// Unboxes "st" directly, so it is only valid once GameStarted is true.
        /// </summary>
        public static double StartTime
        {
            get { return (double) PhotonNetwork.room.CustomProperties["st"]; }
        }

        public static bool GameStarted
        {
            get { return InRoom && PhotonNetwork.room.CustomProperties.ContainsKey("st"); }
        }

        static bool InRoom
        {
            get { return PhotonNetwork.offlineMode || PhotonNetwork.inRoom; }
        }

        /// <summary>
        /// Seconds left before kickoff; only written during the countdown loop in WaitAndRestart.
        /// </summary>
        public static float TimeToNextRoundStart { get; private set;}

        /// <summary>
        /// Clamped at 0 once m_EndTime has passed, and -1 outside a room. Update treats exactly 0
        /// as the end of a running match.
        /// </summary>
        public static float TimeToEnd
        {
            get
            {
                return PhotonNetwork.inRoom ?
                    Mathf.Max(0, (float) (Instance.m_EndTime - PhotonNetwork.time)) :
                    -1.0f;
            }
        }

        public static Status State { get; private set; }

        public static event Action<string, bool> ScoreChanged;

        public GameObject MyCar { get; private set; }

        /// <summary>
        /// Written by the menu before the scene loads and read only by RespawnAIs.
        /// </summary>
        public static int OpponentBotCount { private get; set; }

        public static bool IsStartingGame { get; private set; }

        #endregion

        /// <summary>
        /// Online, sending the app to the background leaves the match and returns to the menu;
        /// offline play keeps going.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            // pauseStatus is true if app going to background, false if coming from background
            if (pauseStatus && !PhotonNetwork.offlineMode)
            {
                LoadMainMenuScene();
            }
        }

        /// <summary>
        /// Resets the time scale and audio pause that PauseMenu may have left set in the previous
        /// scene.
        /// </summary>
        void Awake()
        {
            Instance = this;
            Options.Init();
            AudioListener.pause = false;
            Time.timeScale = 1.0f;
        }

        void OnDestroy()
        {
            if (this != Instance)
                return;
            Instance = null;
            // Drops all subscribers so handlers from this scene are not called after it is gone.
            ScoreChanged = null;
        }

        static void SetRoomProperty(string name, object value)
        {
            var props = new Hashtable {{name, value}};
            PhotonNetwork.room.SetCustomProperties(props);
        }

        /// <summary>
        /// Lobby flow. Connecting lasts until a room is joined. While waiting, only the master
        /// counts how long the room has been full, starts a 5 second "pt" countdown once, and
        /// resets it to 0 when a player leaves. After more than 5 full seconds, or at once offline,
        /// the master closes the room, assigns teams and writes "st". Each client leaves the loop
        /// when "st" appears.
        /// </summary>
        IEnumerator Start()
        {
            CarSkin.SetSkin(PhotonNetwork.player, CarSelectionUI.SelectedCarId);

            State = Status.Connecting;
            while (!PhotonNetwork.inRoom)
                yield return null;

            if (!PhotonNetwork.room.CustomProperties.ContainsKey("pt"))
                SetRoomProperty("pt", 0d);

            State = Status.WaitingForPlayers;
            int desiredPlayerCount = PhotonNetwork.room.MaxPlayers;
            while (!GameStarted)
            {
                if (PhotonNetwork.isMasterClient && PhotonNetwork.playerList.Length == desiredPlayerCount)
                {
                    m_TimeWithEnoughPlayers += Time.deltaTime;
                    if ((double) PhotonNetwork.room.CustomProperties["pt"] == 0)
                        SetRoomProperty("pt", PhotonNetwork.time + 5.0);
                }
                else
                {
                    if (PhotonNetwork.isMasterClient)
                        SetRoomProperty("pt", 0d);
                    m_TimeWithEnoughPlayers = 0;
                }
                if (PhotonNetwork.offlineMode || (PhotonNetwork.isMasterClient && (m_TimeWithEnoughPlayers > 5.0f || m_DebugForceStart)))
                {
                    if (!PhotonNetwork.offlineMode)
                        PhotonNetwork.room.IsOpen = false;
                    AssignTeamsAndSpawnPoints();
                    InitProperties();
                }
                yield return null;
            }

            // A client with no "T" was not in the room when teams were assigned, so it cannot play
            // and goes back to the menu.
            if (!PhotonNetwork.player.CustomProperties.ContainsKey("T"))
            {
                LoadMenuScene();
                yield break;
            }

            State = Status.Running;
            m_EndTime = (double) PhotonNetwork.room.CustomProperties["et"];
            Debug.Log("in room");

            if (PhotonNetwork.isMasterClient)
            {
                float delay = PhotonNetwork.offlineMode ? 3 : 5;
                // Offline the first kickoff is 3 seconds away and online 5; the RPC reaches all
                // clients, including this one.
                StartNextRound(PhotonNetwork.time + delay);
            }
        }

        /// <summary>
        /// Requires the player to carry a "T" property; unboxing a missing value throws.
        /// </summary>
        public static Team GetTeam(PhotonPlayer player)
        {
            return (Team)player.CustomProperties["T"];
        }

        /// <summary>
        /// Alternates teams by player list order, so four players become Blue, Orange, Blue,
        /// Orange. Each player gets the first free spawn point of its team, stored as a byte under
        /// "S". First throws if a team runs out of points.
        /// </summary>
        static void AssignTeamsAndSpawnPoints()
        {
            var occupiedSpawnPoints = new HashSet<SpawnPoint>();
            for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
            {
                var props = new Hashtable();
                Team team = i % 2 == 0 ? Team.Blue : Team.Orange;
                props["T"] = team;
                SpawnPoint point = SpawnPoint.All.First(s => !occupiedSpawnPoints.Contains(s) && s.Team == team);
                occupiedSpawnPoints.Add(point);
                int id = point.Id;
                props["S"] = (byte) id;
                PhotonNetwork.playerList[i].SetCustomProperties(props);
            }
        }

        void Update()
        {
            float timeToEnd = TimeToEnd;
            // TimeToEnd is also 0 before m_EndTime is read, so the Running check keeps the match
            // from ending early.
            if (State == Status.Running && timeToEnd == 0)
            {
                State = Status.Finished;
                DestroyAIs();
                if (MyCar != null)
                    PhotonNetwork.Destroy(MyCar);
            }

            // Each message fires only on the frame the remaining time crosses its threshold, for
            // example 60.02 then 59.99. Because m_LastTimeToEnd starts at 0, no message appears
            // until a value above the threshold has been seen.
            if (timeToEnd <= 60 && m_LastTimeToEnd > 60)
                MessageUI.ShowMessage("ONE MINUTE LEFT!", 3);
            if (timeToEnd <= 30 && m_LastTimeToEnd > 30)
                MessageUI.ShowMessage("30 SECONDS LEFT!", 3);
            m_LastTimeToEnd = timeToEnd;
        }

        static void SpawnBall()
        {
            if (!PhotonNetwork.isMasterClient)
                return;
            Debug.Log("spawning ball");
            // Placed far off the field; the master moves it to the kickoff spot in WaitAndRestart.
            PhotonNetwork.InstantiateSceneObject("football", new Vector3(-999, -999), Quaternion.identity, 0, null);
        }

        /// <summary>
        /// Rounds both times up to whole seconds, so at network time 123.4 "st" becomes 124 and
        /// "et" becomes 424 (300 seconds later). "LP" is -1 so this write is not taken as a goal by
        /// OnPhotonCustomRoomPropertiesChanged.
        /// </summary>
        static void InitProperties()
        {
            if (!PhotonNetwork.isMasterClient)
                return;

            var props = new Hashtable
            {
                {"st", Math.Ceiling(PhotonNetwork.time)},
                {"et", Math.Ceiling(PhotonNetwork.time + 300.0)},
                {GetScoreKey(Team.Orange), 0},
                {GetScoreKey(Team.Blue), 0},
                {"LP", -1}
            };
            PhotonNetwork.room.SetCustomProperties(props);
        }

        /// <summary>
        /// Offline scoring writes the score directly because there is no other client to race with.
        /// The ball's last toucher decides own goal: a car whose team is not the scoring team
        /// scored against itself. If that view is gone the score still rises, but no event fires
        /// and no new round is scheduled.
        /// </summary>
        public void ProcessGoalSinglePlayer(Team scoringTeam, int lastTouchViewIdOffline)
        {
            string key = GetScoreKey(scoringTeam);
            SetRoomProperty(key, (int) PhotonNetwork.room.CustomProperties[key] + 1);
            var view = PhotonView.Find(lastTouchViewIdOffline);
            if (view == null)
                return;
            bool ownGoal = scoringTeam != view.GetComponent<CarController>().Team;
            ScoreChanged?.Invoke(view.OwnerName(), ownGoal);
            UpdateStats(view.OwnerName(), ownGoal);
            OnGoal();
        }

        /// <summary>
        /// The name must already have an entry from InitStats, otherwise the dictionary indexer
        /// throws.
        /// </summary>
        void UpdateStats(string playerName, bool ownGoal)
        {
            if (ownGoal)
                m_StatsByPlayerName[playerName].OwnGoals++;
            else
                m_StatsByPlayerName[playerName].Goals++;
        }

        public void ClaimGoal(Team scoringTeam)
        {
            Debug.Log("claiming goal");
            CheckAndSwapScore(scoringTeam);
        }

        /// <summary>
        /// Compare-and-swap write: the server applies the new "LP" and score only if both still
        /// match the values read here. For example, with LP -1 and score 2 the write sets LP to
        /// this player's ID and the score to 3. If two clients claim the same goal, the second
        /// finds values that no longer match and is rejected, so the goal counts once.
        /// </summary>
        static void CheckAndSwapScore(Team team)
        {
            var expectedProps = new Hashtable();

            int lastPlayer = (int) PhotonNetwork.room.CustomProperties["LP"];
            expectedProps.Add("LP", lastPlayer);

            string key = GetScoreKey(team);
            var score = (int) PhotonNetwork.room.CustomProperties[key];
            expectedProps.Add(key, score);
            int newScore = score + 1;

            int lastPlayerViewId = PhotonNetwork.player.ID;
            if (PhotonNetwork.offlineMode)
                lastPlayerViewId = BallTakeover.LastTouchViewIdOffline;
            var newProps = new Hashtable
            {
                {"LP", lastPlayerViewId},
                {key, newScore}
            };

            PhotonNetwork.room.SetCustomProperties(newProps, expectedProps);
        }

        public static int GetScore(Team team)
        {
            return (int) PhotonNetwork.room.CustomProperties[GetScoreKey(team)];
        }

        /// <summary>
        /// The key is "SC" followed by the team's numeric value as a byte, so each team has its own
        /// score property.
        /// </summary>
        static string GetScoreKey(Team team)
        {
            return "SC" + (byte) team;
        }

        /// <summary>
        /// Runs on every client after a goal. Only the master schedules the next round, 8 seconds
        /// out, which leaves time to show the goal before WaitAndRestart starts resetting 4 seconds
        /// before kickoff.
        /// </summary>
        void OnGoal()
        {
            if (MyCar)
                MyCar.GetComponent<CarController>().DisableInput();
            int orangeScore = GetScore(Team.Orange);
            int blueScore = GetScore(Team.Blue);
            Debug.Log("score: " + orangeScore + " vs " + blueScore);
            if (!PhotonNetwork.isMasterClient)
                return;
            StartNextRound(PhotonNetwork.time + 8);
        }

        public static Team OtherTeam(Team team)
        {
            return team == Team.Orange ? Team.Blue : Team.Orange;
        }

        void StartNextRound(double startTime)
        {
            if (!PhotonNetwork.isMasterClient)
                return;
            // Rounded up so every client counts down to the same whole-second network time.
            startTime = Math.Ceiling(startTime);
            photonView.RPC("RpcResetPositions", PhotonTargets.All, startTime);
        }

        [PunRPC]
        void RpcResetPositions(double startTime)
        {
            StartCoroutine(WaitAndRestart(startTime));
        }


        public void OnDisconnectedFromPhoton()
        {
            if (PhotonNetwork.offlineMode)
                return;
            // Stops both the lobby loop in Start and any pending WaitAndRestart.
            StopAllCoroutines();
            State = Status.Disconnected;
        }

        public void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
        {
            MessageUI.ShowMessage(otherPlayer.NickName + " disconnected", 3f);
            if (State == Status.Running && !IsGameBalanced())
                State = Status.UnbalancedTeams;
        }

        /// <summary>
        /// Counts Blue players against all others. Teams are balanced when both sides have players
        /// and differ by at most one, so 2 against 1 passes and 3 against 1 does not.
        /// </summary>
        static bool IsGameBalanced()
        {
            int t0 = 0;
            int t2 = 0;
            for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
            {
                PhotonPlayer player = PhotonNetwork.playerList[i];
                Team playerTeam = GetTeam(player);
                if (playerTeam == Team.Blue)
                    t2++;
                else
                    t0++;
            }

            return t0 > 0 && t2 > 0 && Mathf.Abs(t0 - t2) <= 1;
        }

        /// <summary>
        /// Runs when room properties change, including the compare-and-swap writes from
        /// CheckAndSwapScore. Only a change that carries an "LP" other than -1 counts as a goal.
        /// </summary>
        public void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
        {
            if (!propertiesThatChanged.ContainsKey("LP"))
                return;

            var lastPlayer = (int) propertiesThatChanged["LP"];
            if (lastPlayer == -1)
                return;

            PhotonPlayer player = PhotonPlayer.Find(lastPlayer);
            bool ownGoal = true;
            string playerName = null;
            // If the claimer has left the room, the goal still triggers the event and the next
            // round, with a null name and counted as an own goal, but no stats change.
            if (player != null)
            {
                var playerTeam = GetTeam(player);
                // The team whose score key is in this change is the team that scored. The claimer
                // made an own goal if it is on the other team.
                var opponentScoredTeam = propertiesThatChanged.ContainsKey(GetScoreKey(Team.Blue)) ? Team.Blue : Team.Orange;
                ownGoal = playerTeam != opponentScoredTeam;
                playerName = player.NickName;
                UpdateStats(playerName, ownGoal);
            }

            ScoreChanged?.Invoke(playerName, ownGoal);
            OnGoal();
            Debug.Log(" PLAYER " + player + " SCORES!");
        }

        #region Reset and Spawn

        readonly List<AIDriver> m_AIs = new List<AIDriver>();
        /// <summary>
        /// Starts at a value no view ID matches, so the first round skips the ball destroy loop.
        /// </summary>
        int m_CurrentBallViewId = int.MinValue;
        private Dictionary<string, PlayerInfo> m_StatsByPlayerName = new Dictionary<string, PlayerInfo>();

        public class PlayerInfo
        {
            public string Name;
            public int Goals;
            public int OwnGoals;
            public Team Team;
            public bool IsLocal;
        }

        /// <summary>
        /// Round reset for a kickoff at network time S, for example S = 108 after a goal at 100.
        /// Nothing happens until S - 4. Then the owner destroys the old ball while other clients
        /// wait for the destruction to arrive, and online play pauses one more second. The master
        /// spawns the new ball and every client waits for it. Cars and bots respawn frozen, and the
        /// countdown runs until S. Then input, bots and goals are released.
        /// </summary>
        IEnumerator WaitAndRestart(double startTime)
        {
            while (PhotonNetwork.time <= startTime - 4)
                yield return null;

            // Compares with the view ID recorded last round, so the loop ends only once the old
            // ball is really gone, not just replaced.
            while (BallTakeover.Instance != null && BallTakeover.Instance.photonView.viewID == m_CurrentBallViewId)
            {
                DestroyBall();
                yield return null;
            }
            if (!PhotonNetwork.offlineMode)
                yield return new WaitForSeconds(1);
            while (BallTakeover.Instance == null)
            {
                SpawnBall();
                yield return null;
            }

            m_CurrentBallViewId = BallTakeover.Instance.photonView.viewID;

            RespawnCar();
            // Must follow RespawnCar, which sets m_MySpawnPoint that RespawnAIs reads.
            RespawnAIs();
            MyCar.GetComponent<CarController>().DisableInput();

            // Only the master resets the ball's motion and puts it at the kickoff spot above the
            // centre.
            if (PhotonNetwork.isMasterClient)
            {
                GameObject ball = BallTakeover.Instance.gameObject;
                Rigidbody ballRigidbody = ball.GetComponent<Rigidbody>();
                ballRigidbody.velocity = Vector3.zero;
                ballRigidbody.angularVelocity = Vector3.zero;
                ball.transform.position = new Vector3(0, 5, 0);
            }

            IsStartingGame = true;

            while (PhotonNetwork.time <= startTime)
            {
                TimeToNextRoundStart = (float)(startTime - PhotonNetwork.time);
                yield return null;
            }

            IsStartingGame = false;

            if (MyCar)
                MyCar.GetComponent<CarController>().EnableInput();
            EnableAIs();

            // Reopens every goal that locked itself after reporting a goal.
            GoalTrigger.UnlockAll();

            InitStats();
        }

        /// <summary>
        /// Adds only names not seen yet, so stats carry over between rounds. Players or bots that
        /// share a nickname share one entry.
        /// </summary>
        private void InitStats()
        {
            foreach (PhotonPlayer player in PhotonNetwork.playerList)
            {
                if (!m_StatsByPlayerName.ContainsKey(player.NickName))
                {
                    m_StatsByPlayerName[player.NickName] = new PlayerInfo()
                    {
                        Name = player.NickName,
                        Team = GetTeam(player),
                        IsLocal = player.IsLocal
                    };
                }
            }

            foreach (AIDriver driver in m_AIs)
            {
                if (!m_StatsByPlayerName.ContainsKey(driver.Nick))
                {
                    m_StatsByPlayerName[driver.Nick] = new PlayerInfo()
                    {
                        Name = driver.Nick,
                        Team = driver.Team,
                        IsLocal = false
                    };
                }
            }
        }

        /// <summary>
        /// Bots exist only offline, so online this does nothing.
        /// </summary>
        void DestroyAIs()
        {
            if (!PhotonNetwork.offlineMode)
                return;
            foreach (AIDriver driver in m_AIs)
            {
                PhotonNetwork.Destroy(driver.gameObject);
            }
            m_AIs.Clear();
        }

        /// <summary>
        /// Offline only. Fills spawn points with bots, skipping the player's own point. blueCount
        /// counts bots on the player's team and orangeCount bots on the other team, whatever their
        /// colour. The player's side gets OpponentBotCount - 1 bots and the other side
        /// OpponentBotCount, so 2 gives one teammate and two opponents.
        /// </summary>
        void RespawnAIs()
        {
            Debug.Log("respawning ais");
            if (!PhotonNetwork.offlineMode)
                return;
            DestroyAIs();
            int blueCount = 0;
            int orangeCount = 0;
            foreach (SpawnPoint sp in SpawnPoint.All)
            {
                if (sp.Team == m_MySpawnPoint.Team && blueCount >= OpponentBotCount - 1)
                    continue;
                if (sp.Team != m_MySpawnPoint.Team && orangeCount >= OpponentBotCount)
                    continue;
                if (sp == m_MySpawnPoint)
                    continue;
                var obj = PhotonNetwork.Instantiate("Car", sp.transform.position, sp.transform.rotation, 0);
                // Bots are enabled here but stay paused until EnableAIs runs at kickoff.
                obj.GetComponent<AIDriver>().enabled = true;
                m_AIs.Add(obj.GetComponent<AIDriver>());
                obj.GetComponent<AIDriver>().Team = sp.Team;
                if (sp.Team == m_MySpawnPoint.Team)
                    blueCount++;
                else
                    orangeCount++;
            }
        }

        public static void LoadMainMenuScene()
        {
            PhotonNetwork.Disconnect();
            SceneManager.LoadScene("Menu");
        }


        public static void LoadErrorScene()
        {
            PhotonNetwork.Disconnect();
            SceneManager.LoadScene("ErrorScene");
        }

        /// <summary>
        /// Instance wrapper around the static method.
        /// </summary>
        public void LoadMenuScene()
        {
            LoadMainMenuScene();
        }


        void EnableAIs()
        {
            foreach (AIDriver driver in m_AIs)
                driver.Paused = false;
        }

        static void DestroyBall()
        {
            // Only the client that owns the ball's view may destroy it; other clients return and
            // wait for the destruction to sync.
            if (BallTakeover.Instance == null)
                return;
            if (!BallTakeover.Instance.photonView.isMine)
                return;
            Debug.Log("destroying ball");
            PhotonNetwork.Destroy(BallTakeover.Instance.gameObject);
        }

        void RespawnCar()
        {
            Debug.Log("respawning car");
            // The spawn point is read from "S" once and cached for later rounds.
            if (m_MySpawnPoint == null)
            {
                byte myAssignedSpawnPointId = (byte) PhotonNetwork.player.CustomProperties["S"];
                m_MySpawnPoint = SpawnPoint.All.First(i => i.Id == myAssignedSpawnPointId);
            }
            if (MyCar != null)
                PhotonNetwork.Destroy(MyCar);
            MyCar = PhotonNetwork.Instantiate("Car", m_MySpawnPoint.transform.position, m_MySpawnPoint.transform.rotation, 0);
            // The camera is enabled only on the local car, not on remote or bot cars.
            MyCar.GetComponent<CarCamera>().enabled = true;
        }

        #endregion
    }
}
