/*
 * Shows GameManager.TimeToEnd as minutes and seconds, checking every frame but rebuilding the text
 * only when the rounded-up second count changes.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace CarSoccer
{
	public class TimeUI : Photon.MonoBehaviour
	{
		int m_LastSeconds;
		Text m_Text;

		void Awake()
		{
			m_Text = GetComponentInChildren<Text>();
		}

		IEnumerator Start()
		{
			while(true)
			{
				int seconds = Mathf.CeilToInt(GameManager.TimeToEnd);
				if(seconds != m_LastSeconds)
				{
					var span = TimeSpan.FromSeconds(GameManager.TimeToEnd);
					m_Text.text = span.ToString("mm\\:ss");
				}
				m_LastSeconds = seconds;
				yield return null;
			}
		}
	}
}
