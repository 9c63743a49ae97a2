/*
 * Shows the whole seconds left before a round starts, rounded up so 2.3 shows 3, and stays blank
 * otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CarSoccer
{
	public class CountDownUI : MonoBehaviour
	{
		public Text Text;

		void Awake()
		{
			Text.text = "";
		}

		void Update()
		{
			if (!GameManager.IsStartingGame)
			{
				Text.text = "";
			}
			else
			{
				int time = Mathf.CeilToInt(GameManager.TimeToNextRoundStart);
				Text.text = time == 0 ? "" : time.ToString();
			}
		}
	}
}
