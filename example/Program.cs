// The device: runs the frames, takes a player's taps from standard input and prints the screen.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CarSoccer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>
    /// Fixed frame length of one sixtieth of a second; in scripted runs "wait 0.5" becomes
    /// Math.Round(0.5 * 60) = 30 such frames, so game time does not depend on how fast the machine
    /// runs.
    /// </summary>
    const float kStep = 1 / 60f;
    static readonly CultureInfo s_InvariantCulture = CultureInfo.InvariantCulture;

    public static void Register()
    {
        World.Register();
    }

    /// <summary>
    /// Loads the Menu scene and runs one frame before the first command is read. When realTime is
    /// false, time moves only on "wait" lines, so every command between two waits runs in the same
    /// frame. Reading stops at the end of input or at a "quit" line, and Photon is disconnected
    /// either way.
    /// </summary>
    public static void Run(TextReader input, bool realTime)
    {
        SceneManager.LoadScene("Menu");
        Host.Frame(kStep);
        if (realTime)
            RunRealTime(input);
        else
            for (string line; (line = input.ReadLine()) != null && !IsQuit(line);)
            {
                // Wait gives -1 for any line that is not "wait <seconds>", and only those lines
                // are executed; a wait line only advances frames.
                float wait = Wait(line);
                if (wait < 0)
                    Execute(line);
                // "wait 0.1" runs 6 frames, while "wait 0.005" is 0.3 of a frame and rounds to
                // none.
                for (int i = (int)Math.Round(wait * 60); i > 0; i--)
                    Host.Frame(kStep);
            }
        // Reached on quit and at end of input alike, so an open connection is dropped before Run
        // returns.
        PhotonNetwork.Disconnect();
    }

    static void Main()
    {
        // Register has to come first, because Run loads "Menu", which World.Register adds along
        // with the other scenes and prefabs.
        Register();
        Run(Console.In, true);
    }

    // Commands are read on a background thread and run between frames; `wait` holds back the next ones.
    static void RunRealTime(TextReader input)
    {
        // The queue hands lines from the reader thread to the frame loop; ReadLine blocks, so
        // reading on the frame thread would stop frames while waiting for input.
        var lines = new BlockingCollection<string>();
        // The thread adds "quit" when input ends, so the loop ends the same way as for a typed
        // quit; IsBackground keeps a reader blocked in ReadLine from holding the process open.
        new Thread(() =>
        {
            for (string line; (line = input.ReadLine()) != null;)
                lines.Add(line);
            lines.Add("quit");
        }) { IsBackground = true }.Start();
        var clock = Stopwatch.StartNew();
        // last is the clock time of the previous frame; resume is the time before which no further
        // line is taken from the queue.
        double last = 0, resume = 0;
        while (true)
        {
            string line;
            // The clock is tested before TryTake, so during a wait lines stay queued. Frames keep
            // running through a wait: "wait 2" read at 5 s sets resume to 7 s, and the lines after
            // it run at the first frame at or after 7 s.
            while (clock.Elapsed.TotalSeconds >= resume && lines.TryTake(out line))
            {
                if (IsQuit(line))
                    return;
                float wait = Wait(line);
                if (wait < 0)
                    Execute(line);
                else
                    resume = clock.Elapsed.TotalSeconds + wait;
            }
            double now = clock.Elapsed.TotalSeconds;
            // The frame delta is the real time since the last frame, capped at 0.1 s, so a 0.35 s
            // stall gives one 0.1 s step.
            Host.Frame((float)Math.Min(now - last, 0.1));
            last = now;
            // Sleeps until one kStep after the frame started; if this frame took 5 ms, (16.7 - 5)
            // ms truncates to 11, and if it took longer than kStep the next frame starts at once.
            int sleep = (int)((last + kStep - clock.Elapsed.TotalSeconds) * 1000);
            if (sleep > 0)
                Thread.Sleep(sleep);
        }
    }

    static bool IsQuit(string line) { return line.Trim() == "quit"; }

    static float Wait(string line)
    {
        // Splitting into at most two parts keeps everything after "wait" as the number; "wait"
        // alone gives one part and -1, so it goes to Execute like any other line.
        var w = line.Trim().Split(' ', 2);
        return w[0] == "wait" && w.Length == 2 ? float.Parse(w[1], s_InvariantCulture) : -1;
    }

    static void Execute(string line)
    {
        // Verb, object name and the rest: "type Nick Big Joe" gives the value "Big Joe" with its
        // space kept; a blank line gives no words and does nothing.
        var w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0)
            return;
        // These three act on no object, so they are handled before the name lookup.
        switch (w[0])
        {
            case "screen":
                Screen();
                return;
            case "pause":
            case "resume":
                Pause(w[0] == "pause");
                return;
        }
        // The second word must be a name that GameObject.Find returns; otherwise the line is
        // reported on standard error and dropped.
        var go = w.Length > 1 ? GameObject.Find(w[1]) : null;
        if (!go)
        {
            Console.Error.WriteLine("not on screen: " + line);
            return;
        }
        string value = w.Length > 2 ? w[2] : "";
        switch (w[0])
        {
            case "tap":
                var button = go.GetComponent<Button>();
                // A tap on an object without a Button, or on one that is not interactable, does
                // nothing and reports nothing, as a player's tap on a disabled button would.
                if (button && button.interactable)
                    button.onClick.Invoke();
                break;
            case "press":
                // Every pointer handler on the object gets a new PointerEventData, for controls
                // held over time, as in "press Gas", "wait 1", "release Gas".
                foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(new PointerEventData());
                break;
            case "release":
                foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(new PointerEventData());
                break;
            case "type":
                var field = go.GetComponent<InputField>();
                // Setting the text and then raising onEndEdit with the same value acts as a
                // finished edit; in the Menu scene this is what makes the Nick field save the
                // nick.
                field.text = value;
                field.onEndEdit.Invoke(value);
                break;
            case "set":
                var slider = go.GetComponent<Slider>();
                // A Slider takes a float ("set Volume 0.5"); any other object is treated as a
                // Dropdown and takes an option index ("set Quality 2").
                if (slider)
                    slider.value = float.Parse(value, s_InvariantCulture);
                else
                    go.GetComponent<Dropdown>().value = int.Parse(value, s_InvariantCulture);
                break;
            case "menu":
                // Calls, with no arguments, each method of each behaviour whose [ContextMenu] item
                // name equals the value, whatever its access; if none matches, nothing happens and
                // nothing is reported.
                foreach (var c in go.GetComponents<MonoBehaviour>())
                    foreach (var m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        if (m.GetCustomAttribute<ContextMenuAttribute>()?.itemName == value)
                            m.Invoke(c, null);
                break;
            default:
                Console.Error.WriteLine("unknown command: " + line);
                break;
        }
    }

    // The app goes to the background (true) or comes back (false).
    static void Pause(bool paused)
    {
        // SendMessage reaches only the components that define OnApplicationPause.
        foreach (var go in Object.FindObjectsOfType<GameObject>())
            go.SendMessage("OnApplicationPause", paused);
    }

    /// <summary>
    /// Prints a text snapshot of the scene, texts, fields, sliders, dropdowns, buttons, stadiums,
    /// cars, ball and pickups; the flush makes all of it appear before the next command when output
    /// is piped.
    /// </summary>
    static void Screen()
    {
        var o = Console.Out;
        o.WriteLine("scene: " + Application.loadedLevelName);
        foreach (var t in Object.FindObjectsOfType<Text>())
            if (!string.IsNullOrEmpty(t.text))
                o.WriteLine(t.name + ": " + t.text);
        foreach (var f in Object.FindObjectsOfType<InputField>())
            o.WriteLine(f.name + ": " + f.text);
        foreach (var s in Object.FindObjectsOfType<Slider>())
            o.WriteLine(s.name + ": " + s.value.ToString("0.##", s_InvariantCulture));
        foreach (var d in Object.FindObjectsOfType<Dropdown>())
            o.WriteLine(d.name + ": " + (d.value >= 0 && d.value < d.options.Count ? d.options[d.value].text : "-"));
        var buttons = Object.FindObjectsOfType<Button>().Select(b => b.name + (b.interactable ? "" : "[disabled]"));
        o.WriteLine("buttons: " + string.Join(" ", buttons));
        foreach (var s in Object.FindObjectsOfType<StadiumSelector>())
            o.WriteLine("stadium: " + string.Join(" ", s.StadiumModels.Where(m => m.activeSelf).Select(m => m.name)));
        // Speed is printed to one decimal place and rpm as a whole number; " nitro" needs
        // GetComponentInChildren to find a ParticleSystem, which by Unity's default skips inactive
        // objects.
        foreach (var c in Object.FindObjectsOfType<CarController>())
            o.WriteLine(string.Format(s_InvariantCulture, "car {0}: {1} {2} at {3} facing {4} speed {5:0.0} engine {6:0} rpm{7}", c.name, c.photonView.OwnerName(),
                c.Team, c.transform.position, c.transform.forward, c.GetComponent<Rigidbody>().velocity.magnitude, c.GetComponent<SCC_Audio>().m_EngineRpm,
                c.GetComponentInChildren<ParticleSystem>() ? " nitro" : ""));
        if (BallTakeover.Instance)
            o.WriteLine(string.Format(s_InvariantCulture, "ball: at {0} speed {1:0.0}", BallTakeover.Instance.transform.position,
                BallTakeover.Instance.GetComponent<Rigidbody>().velocity.magnitude));
        foreach (var p in Object.FindObjectsOfType<BoostPickup>())
            if (p.GetComponent<Renderer>().enabled)
                o.WriteLine("pickup: at " + p.transform.position);
        o.Flush();
    }
}
