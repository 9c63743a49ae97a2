/*
 * Stores the nickname, volume and quality level in PlayerPrefs. Init applies the saved values at
 * game start; the component wires a slider and a dropdown that apply and save changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CarSoccer
{
    public class Options : MonoBehaviour
    {
        public static string NickName
        {
            get
            {
                // A missing or blank nickname is replaced by "player" plus a random number from 0
                // to 9999, which is saved so it stays the same on later runs.
                string s = PlayerPrefs.GetString("nick", null);
                if (!string.IsNullOrWhiteSpace(s))
                    return s;
                s = "player" + Random.Range(0, 10000);
                PlayerPrefs.SetString("nick", s);
                PlayerPrefs.Save();
                return s;
            }
        }

        public static void SetNick(string nick)
        {
            // Blank input is ignored, so the saved nickname is kept.
            if (string.IsNullOrWhiteSpace(nick))
                return;
            PlayerPrefs.SetString("nick", nick);
            PlayerPrefs.Save();
        }

        public Slider VolumeSlider;
        public Dropdown QualityDropdown;

        static void Load(out float volume, out int quality)
        {
            volume = PlayerPrefs.GetFloat("volume", 1.0f);
            // Quality -1 means no level was ever chosen.
            quality = PlayerPrefs.GetInt("quality", -1);
        }

        public static void Init()
        {
            float volume;
            int quality;
            Load(out volume, out quality);
            AudioListener.volume = volume;
            if (quality != -1)
                QualitySettings.SetQualityLevel(quality);
        }

        void Awake()
        {
            int quality;
            float volume;
            Load(out volume, out quality);

            QualityDropdown.options.Clear();
            foreach (string name in QualitySettings.names)
                QualityDropdown.options.Add(new Dropdown.OptionData() {text = name});

            // Set once the options exist and before listeners are added, so loading saved values
            // does not write them back; never chosen shows the active level.
            QualityDropdown.value = quality == -1 ? QualitySettings.GetQualityLevel() : quality;
            VolumeSlider.value = volume;
            QualityDropdown.onValueChanged.AddListener(OnQualitySelected);
            VolumeSlider.onValueChanged.AddListener(OnVolumeChanged);
        }

        void OnDestroy()
        {
            QualityDropdown.onValueChanged.RemoveListener(OnQualitySelected);
            VolumeSlider.onValueChanged.RemoveListener(OnVolumeChanged);
        }

        static void OnVolumeChanged(float value)
        {
            AudioListener.volume = value;
            PlayerPrefs.SetFloat("volume", value);
        }

        static void OnQualitySelected(int quality)
        {
            PlayerPrefs.SetInt("quality", quality);
            QualitySettings.SetQualityLevel(quality);
        }
    }
}
