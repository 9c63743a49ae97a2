/*
 * Shows team scores and a five-second goal message. It subscribes to GameManager.ScoreChanged in
 * Awake and unsubscribes in OnDestroy, refreshes both score texts on every change, and shows a
 * message only when a scoring player's name comes with the change.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace CarSoccer
{
    public class ScoreUI : Photon.MonoBehaviour
    {
        public Text BlueScoreText;
        public Text OrangeScoreText;
        public Text ScoreMessageText;

        void Awake()
        {
            GameManager.ScoreChanged += OnScoreChanged;
            ScoreMessageText.text = "";
        }

        void OnDestroy()
        {
            GameManager.ScoreChanged -= OnScoreChanged;
        }

        void OnScoreChanged(string scoringPlayer,bool ownGoal)
        {
            BlueScoreText.text = GameManager.GetScore(Team.Blue).ToString();
            OrangeScoreText.text = GameManager.GetScore(Team.Orange).ToString();
            // A null name refreshes the scores only, with no message.
            if(null == scoringPlayer)
                return;
            StartCoroutine(ShowMessage(scoringPlayer + (ownGoal ? " scored an own goal" : " scored!")));
        }

        IEnumerator ShowMessage(string message)
        {
            ScoreMessageText.text = message;
            yield return new WaitForSeconds(5);
            ScoreMessageText.text = "";
        }
    }
}
