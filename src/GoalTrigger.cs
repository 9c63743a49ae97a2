/*
 * Goal zone trigger. The first ball contact locks it until GameManager unlocks all goals at the
 * next kickoff. Only the client controlling the ball reports the goal, credited to the team
 * opposite the goal's own Team.
 */
using UnityEngine;

namespace CarSoccer
{
    public class GoalTrigger : MonoBehaviour
    {
        public Team Team;

        #region Properties

        public bool Locked { get; set; }

        #endregion

        void OnTriggerStay(Collider other)
        {
            if (Locked)
                return;
            if (!other.CompareTag("Ball"))
                return;
            // Locks before the ownership check, so every client stops reacting to this goal, and
            // only the controlling client goes on to report it.
            Locked = true;
            var ball = other.gameObject.GetComponent<BallTakeover>();
            if (!(ball.photonView.isMine || ball.GetComponent<RigidbodySync>().ForceLocalControl))
                return;
            Team scoringTeam = GameManager.OtherTeam(Team);
            if (PhotonNetwork.offlineMode)
                GameManager.Instance.ProcessGoalSinglePlayer(scoringTeam, BallTakeover.LastTouchViewIdOffline);
            else
                GameManager.Instance.ClaimGoal(scoringTeam);
        }

        public static void UnlockAll()
        {
            foreach (GoalTrigger trigger in FindObjectsOfType<GoalTrigger>())
                trigger.Locked = false;
        }
    }
}
