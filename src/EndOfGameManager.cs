/*
 * Waits for the match to end, then shows the end screen with the result, one stat line per player
 * and the coins the local player earned. The coins are added to Shop only outside offline mode.
 * The coroutine starts with Start and runs once.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace CarSoccer
{
    public class EndOfGameManager : Photon.MonoBehaviour
    {
        public GameObject EndScreen;
        public Text ResultText;

        public GameObject StatsLineTemplate;
        public Text MatchFinishedText;


        public Color OrangeLineColor = Color.yellow;
        public Color BlueLineColor = Color.blue;

        public int CoinsPerGoal = 100;

        public int CoinsPerOwnGoal = -200;
        public int CoinsPerTeamWin = 1000;
        public Text EarnedCoinsText;

        IEnumerator Start()
        {
            // The template is hidden so only its clones appear.
            StatsLineTemplate.SetActive(false);
            ResultText.text = "";
            EndScreen.SetActive(false);

            var wait = new WaitForSeconds(0.5f);
            // Polls every half second until the match finishes or is interrupted by unbalanced
            // teams.
            while (GameManager.State != GameManager.Status.Finished && GameManager.State != GameManager.Status.UnbalancedTeams)
                yield return wait;

            if(GameManager.State == GameManager.Status.UnbalancedTeams)
                MatchFinishedText.text = "MATCH INTERRUPTED";

            EndScreen.SetActive(true);

            int orangeScore = GameManager.GetScore(Team.Orange);
            int blueScore = GameManager.GetScore(Team.Blue);

            string resultText;
            int higherScore;
            int lowerScore;
            int money = 0;
            // The win bonus goes only to the local player on the winning team; a draw pays no
            // bonus.
            if (orangeScore > blueScore)
            {
                if (GameManager.GetTeam(PhotonNetwork.player) == Team.Orange) money += CoinsPerTeamWin;
                resultText = "TEAM ORANGE WON";
                higherScore = orangeScore;
                lowerScore = blueScore;
            }
            else if (orangeScore < blueScore)
            {
                if (GameManager.GetTeam(PhotonNetwork.player) == Team.Blue) money += CoinsPerTeamWin;
                resultText = "TEAM BLUE WON";
                higherScore = blueScore;
                lowerScore = orangeScore;
            }
            else
            {
                resultText = "DRAW";
                higherScore = blueScore;
                lowerScore = orangeScore;
            }


            // Most goals come first; ties put fewer own goals first.
            var stats = GameManager.Instance.GetStats().OrderByDescending(i => i.Goals).ThenBy(i => i.OwnGoals);
            foreach (var playerInfo in stats)
            {
                GameObject statLine = Instantiate(StatsLineTemplate);
                statLine.GetComponent<Image>().color = playerInfo.Team == Team.Blue ? BlueLineColor : OrangeLineColor;
                // Each clone is parented beside the template and its scale reset to one.
                statLine.transform.SetParent(StatsLineTemplate.transform.parent);
                statLine.transform.localScale = Vector3.one;
                statLine.transform.Find("Name").GetComponent<Text>().text = playerInfo.Name;
                statLine.transform.Find("Goals").GetComponent<Text>().text = playerInfo.Goals.ToString();
                // Own goals subtract: with default rates, 2 goals and 1 own goal give 2×100 − 200
                // = 0.
                int score = playerInfo.Goals * CoinsPerGoal + playerInfo.OwnGoals * CoinsPerOwnGoal;
                statLine.transform.Find("Score").GetComponent<Text>().text = score.ToString();
                statLine.SetActive(true);

                // A negative score for the local player is floored at 0, so it never reduces the
                // win bonus.
                if (playerInfo.IsLocal) money += Mathf.Max(0, score);
            }
            
            // Offline mode counts as training and awards nothing.
            if (!PhotonNetwork.offlineMode)
            {
                EarnedCoinsText.text = string.Format("YOU EARNED {0} COINS", money);
                Shop.Coins += money;
            }
            else
            {
                EarnedCoinsText.text = "NO COINS EARNED (TRAINING MODE)";
            }

            // The winner's score comes first, e.g. TEAM ORANGE WON 3 : 1.
            ResultText.text = string.Format("{0} {1} : {2}", resultText, higherScore, lowerScore);
        }
    }
}
