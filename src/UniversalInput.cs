/*
 * Holds shared input state that touch controls write and game code reads through static methods.
 * Jump, Fire1, Camera and Nitro each keep a held state and a pressed-this-frame state, and
 * LateUpdate resets the pressed states. The two axes ease toward the value last set, and any other
 * axis name falls back to Unity's Input.GetAxis. Only the four names seeded in Awake can be used;
 * any other button name throws, because the dictionaries are read by key.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CarSoccer
{
	public class UniversalInput:MonoBehaviour
	{
        static readonly Dictionary<string,bool> s_ButtonsDown = new Dictionary<string,bool>();
        static readonly Dictionary<string,bool> s_Buttons = new Dictionary<string,bool>();
        static UniversalInput s_Instance;

        const float kLerpSpeed = 20;

        static float s_Horizontal;
        static float s_Vertical;

        void Awake()
        {
            s_Instance = this;
            s_Buttons["Jump"] = false;
            s_Buttons["Fire1"] = false;
            s_Buttons["Camera"] = false;
            s_Buttons["Nitro"] = false;
            ClearButtonsDown();
        }

        static void ClearButtonsDown()
        {
            s_ButtonsDown["Jump"] = false;
            s_ButtonsDown["Fire1"] = false;
            s_ButtonsDown["Camera"] = false;
            s_ButtonsDown["Nitro"] = false;
        }

        void OnDestroy()
        {
            if(s_Instance == this)
                s_Instance = null;
        }

        public static void SetButton(string btn,bool state)
        {
            // Down state is set only when the button goes down and is cleared in LateUpdate, so it
            // reads true only during the frame it was pressed.
            s_ButtonsDown[btn] = state && !s_Buttons[btn];
            s_Buttons[btn] = state;
        }

		public static bool GetButton(string btn)
		{
		    return s_Buttons[btn];
		}

        public static bool GetButtonDown(string btn)
        {
            return s_ButtonsDown[btn];
        }

        public static void SetAxis(string name,float value)
        {
            switch(name)
            {
                case "Horizontal":
                    // Each call closes a fraction deltaTime*20 of the gap: at 60 fps that is one
                    // third, so going from 0 toward 1 the axis reads about 0.33, then 0.56; a
                    // deltaTime above 0.05 clamps the fraction to 1 and jumps straight there.
                    s_Horizontal = Mathf.Lerp(s_Horizontal,value,Time.deltaTime * kLerpSpeed);
                    break;
                case "Vertical":
                    s_Vertical = Mathf.Lerp(s_Vertical,value,Time.deltaTime * kLerpSpeed);
                    break;
            }
        }

        public static float GetAxis(string name)
        {
            switch(name)
            {
                case "Horizontal":
                    return s_Horizontal;
                case "Vertical":
                    return s_Vertical;
                default:
                    return Input.GetAxis(name);
            }
        }

        void LateUpdate()
        {
            ClearButtonsDown();
        }
    }
}
