/*
 * Keeps one object alive across scene loads and tries to show an ad half a second after each load
 * of any scene but Menu or ErrorScene, while the reklama flag lets an attempt run at most once per
 * 15 seconds.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class Reklamy : MonoBehaviour
{
    public static Reklamy instance { get; private set; }

    public string gameId = "YOUR_GAME_ID";
    private bool reklama = false;

    public static Reklamy Instance => instance;

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            // A later copy destroys its whole root hierarchy, so only the first instance survives.
            Destroy(transform.root.gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(transform.root.gameObject);
    }

    public void reklam()
    {
        if (reklama == false)
        {
            if (Advertisement.IsReady())
            {
                Advertisement.Show();
                reklama = true;
            }
            Invoke("ReklamaON", 15f);
        }
    }

    void ReklamaON()
    {
        reklama = false;
    }

    private void OnLevelWasLoaded(int level)
    {
        if (Application.loadedLevelName != "Menu" && Application.loadedLevelName != "ErrorScene")
        {
            Invoke("reklam", 0.5f);
        }
    }
}
