/*
 * Runs online end-to-end tests in which a Net fixture picks a free loopback port, writes it into
 * the client settings file, launches the server and extra player processes from the build output,
 * and captures their standard output. A test passes Net.Play a mixed list of steps, and a Script
 * reader turns it into the command lines that Program.Run reads. While a step waits on a condition
 * or on time, the reader paces this client at about 60 frames a second. Many conditions poll
 * another process's captured output, so assertions match the text those processes print. Dispose
 * kills every started process and puts back the settings file and temporary prefs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using CarSoccer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Online play on 127.0.0.1: this process is one client (frames in step with the clock, as the server's
// time is real), the server stand-in and the other players are processes of the test's own build output.
sealed class Net : IDisposable
{
    /// <summary>
    /// The settings file sits beside the test binaries; each Net overwrites it with the chosen port
    /// and Dispose writes the old text back.
    /// </summary>
    static readonly string s_Directory = AppContext.BaseDirectory, s_SettingsFile = Path.Combine(s_Directory, "Resources", "PhotonServerSettings.json");
    /// <summary>
    /// Read at construction, before the constructor overwrites the file, so Dispose can restore
    /// what was there.
    /// </summary>
    readonly string m_Settings = File.ReadAllText(s_SettingsFile);
    /// <summary>
    /// Every started process is a key, which is how Dispose finds them all; the value is that
    /// process's stdout, and both the output handler and Out lock on it.
    /// </summary>
    readonly Dictionary<Process, StringBuilder> m_Out = new Dictionary<Process, StringBuilder>();
    readonly List<string> m_Prefs = new List<string>();
    /// <summary>
    /// One monotonic clock shared by all instances; every deadline, poll interval and frame slot is
    /// measured on it.
    /// </summary>
    static readonly Stopwatch s_Clock = Stopwatch.StartNew();
    public Process Server, Rival;

    // Starts the server with these arguments (none when null) on a free port the clients are pointed at.
    public Net(string serverArgs = "")
    {
        // Runs Game's static constructor now, before the settings file is rewritten, instead of
        // whenever Game is first touched.
        RuntimeHelpers.RunClassConstructor(typeof(Game).TypeHandle);
        // Port 0 makes the OS pick a free port; the listener is stopped right away so the server
        // can bind that port.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        File.WriteAllText(s_SettingsFile, "{\"address\":\"localhost\",\"port\":" + port + "}");
        // With null no server starts, but the settings still name the free port, so clients find
        // nothing listening there.
        if (serverArgs == null)
            return;
        Server = Start("PhotonServer.dll", "--port " + port + " " + serverArgs, null);
        // Waits up to 20 seconds for the server to print "listening"; a timeout does not fail
        // here, and the steps simply go on.
        var end = s_Clock.Elapsed.TotalSeconds + 20;
        while (!Out(Server).Contains("listening") && s_Clock.Elapsed.TotalSeconds < end)
            Thread.Sleep(20);
    }

    Process Start(string dll, string args, string prefs)
    {
        // Uses DOTNET_HOST_PATH when set, otherwise dotnet from PATH; the dll path is quoted so
        // spaces in the directory survive.
        var si = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", "\"" + Path.Combine(s_Directory, dll) + "\" " + args)
            { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        // Each player process gets its own prefs file through this environment variable.
        if (prefs != null)
            si.Environment["PLAYERPREFS"] = prefs;
        var p = new Process { StartInfo = si };
        // Registered before Start so Dispose still reaches the process even if starting it throws.
        var o = m_Out[p] = new StringBuilder();
        // Output events arrive on other threads, so appends lock the same builder that Out locks
        // to read.
        p.OutputDataReceived += (s, e) => { lock (o) o.AppendLine(e.Data); };
        // Stderr is read and dropped; draining both redirected streams keeps the child from
        // blocking on a full pipe.
        p.ErrorDataReceived += (s, e) => { };
        p.Start();
        p.BeginOutputReadLine();
        p.BeginErrorReadLine();
        return p;
    }

    // Another player: the example program with its own prefs, named NICK, then these commands.
    public Process Player(string nick, string commands)
    {
        // A fresh temp file name per player, so no two players share prefs; Dispose deletes each
        // one.
        m_Prefs.Add(Path.Combine(Path.GetTempPath(), "carsoccer-" + Guid.NewGuid() + ".json"));
        var p = Start("example.dll", "", m_Prefs.Last());
        // Opens Options, types the nick and closes before the given commands, all written as one
        // newline-separated block.
        Send(p, "tap Options\ntype Nick " + nick + "\ntap Close\n" + commands);
        return p;
    }

    public static void Send(Process p, string lines)
    {
        p.StandardInput.WriteLine(lines);
        p.StandardInput.Flush();
    }

    /// <summary>
    /// Returns a copy taken under the lock, so callers can search it while more output arrives.
    /// </summary>
    public string Out(Process p) { lock (m_Out[p]) return m_Out[p].ToString(); }

    // Until Rival's screen shows TEXT (asked for four times a second).
    public Func<bool> Shows(string text)
    {
        // A negative value marks the first call of this condition.
        double next = -1;
        return () =>
        {
            // Rival is read on every call, so Shows can be built before Rival is assigned, as it
            // is inside Match's step list.
            var p = Rival;
            // The first call wipes Rival's old output, so only screens requested from now on can
            // satisfy the check.
            if (next < 0)
                lock (m_Out[p]) m_Out[p].Clear();
            else if (Out(p).Contains(text))
                return true;
            // A screen is requested at most every 0.25 s; at 60 frames a second that is roughly
            // every 15th poll.
            if (s_Clock.Elapsed.TotalSeconds > next)
            {
                next = s_Clock.Elapsed.TotalSeconds + 0.25;
                Send(p, "screen");
            }
            return false;
        };
    }

    // Rival makes a room of two and is its master; this client joins, and the match runs.
    public object[] Match(params object[] then)
    {
        // Starts Rival, then waits for the server log to show its room, so this client's Online2
        // tap joins that room instead of making its own; the extra steps run once the state is
        // Running.
        return new object[] { (Action)(() => Rival = Player("Rival", "tap Online2")), (Func<bool>)(() => Out(Server).Contains("create room")),
            "tap Online2", (Func<bool>)(() => GameManager.State == GameManager.Status.Running) }.Concat(then).ToArray();
    }

    // Runs this client: commands, Actions between frames, Func<bool> (frames until true, 20 s at most), seconds of frames.
    public void Play(params object[] steps)
    {
        // Resets the time scale to 1 so game time moves with the wall-clock pacing of Script.
        Time.timeScale = 1;
        // Script supplies every input line, and Run stops reading when it returns null.
        Program.Run(new Script(steps), false);
    }

    class Script : TextReader
    {
        readonly Queue<object> m_Steps;
        /// <summary>
        /// The pending wait condition; null when no step is waiting.
        /// </summary>
        Func<bool> m_Until;
        /// <summary>
        /// m_End is the timeout for the pending condition, and m_Next is the real time of the next
        /// frame slot.
        /// </summary>
        double m_End, m_Next;
        int m_Step;
        public Script(object[] steps) { m_Steps = new Queue<object>(steps); }

        public override string ReadLine()
        {
            while (true)
            {
                double now = s_Clock.Elapsed.TotalSeconds;
                // While the condition is false, each call yields exactly one frame.
                if (m_Until != null && !m_Until())
                {
                    // The message gives the step's 1-based position among all dequeued steps.
                    Assert.True(now < m_End, "timed out at step " + m_Step);
                    // Sleeping until m_Next keeps frames about 1/60 s apart in real time.
                    Thread.Sleep((int)Math.Max(0, (m_Next - now) * 1000));
                    // Taking the max with now stops missed slots being made up in a burst: with
                    // now 2.0 and m_Next 1.9, the next slot is 2.0167.
                    m_Next = Math.Max(m_Next, now) + 1 / 60.0;
                    return "wait 0.0167";
                }
                m_Until = null;
                // Null ends Program.Run's input.
                if (m_Steps.Count == 0)
                    return null;
                var s = m_Steps.Dequeue();
                m_Step++;
                // A string is handed to the game as one command line.
                if (s is string line)
                    return line;
                // An Action runs at once, and the loop moves on to the next step without spending
                // a frame.
                if (s is Action a)
                    a();
                else if (s is Func<bool> f)
                {
                    // A condition step gets 20 seconds from now to become true.
                    m_Until = f;
                    m_End = now + 20;
                }
                else
                {
                    // Any other step is a number of seconds: 0.5 at now 10 makes the condition
                    // true from 10.5, and m_End then moves to 11.5, so the timeout assert only
                    // fires if frames stall a further second.
                    m_End = now + Convert.ToDouble(s);
                    m_Until = () => s_Clock.Elapsed.TotalSeconds >= m_End;
                    m_End++;
                }
            }
        }
    }

    public void Dispose()
    {
        // This client leaves the network before the other processes are killed.
        PhotonNetwork.Disconnect();
        foreach (var p in m_Out.Keys)
        {
            try
            {
                // Kill(true) takes down the whole process tree, then waits up to 5 seconds for the
                // exit.
                p.Kill(true);
                p.WaitForExit(5000);
            }
            catch (InvalidOperationException) { }
            p.Dispose();
        }
        File.WriteAllText(s_SettingsFile, m_Settings);
        foreach (var f in m_Prefs)
            File.Delete(f);
    }
}

public class OnlineTests
{
    /// <summary>
    /// A lambda has no type inside params object[]; passing it through Until makes it a
    /// Func&lt;bool&gt; that Script recognizes.
    /// </summary>
    static Func<bool> Until(Func<bool> f) { return f; }
    static Func<bool> Scene(string name) { return () => Application.loadedLevelName == name; }
    /// <summary>
    /// Relies on UnityEngine.Object's bool conversion, which is true when an object by that name
    /// was found.
    /// </summary>
    static bool Shown(string name) { return GameObject.Find(name); }
    static string Text(string name) { return Shown(name) ? GameObject.Find(name).GetComponent<Text>().text : null; }
    /// <summary>
    /// Sorting makes the comparisons independent of the order in which the scene returns the Text
    /// components.
    /// </summary>
    static string[] Lines(string name) { return Object.FindObjectsOfType<Text>().Where(t => t.name == name).Select(t => t.text).OrderBy(t => t).ToArray(); }
    /// <summary>
    /// The first car this client does not own; null until the remote car has spawned.
    /// </summary>
    static CarController Remote { get { return Object.FindObjectsOfType<CarController>().FirstOrDefault(c => !c.IsMine); } }

    [Fact]
    public void Online2_CreatesARoomOfTwo_TheNextPlayerJoinsIt()
    {
        using var n = new Net();
        n.Play("tap Online2", Until(() => PhotonNetwork.inRoom), () =>
        {
            // The room was created by this client with room for two, and nobody else is in it yet.
            Assert.Equal(2, PhotonNetwork.room.MaxPlayers);
            Assert.Single(PhotonNetwork.playerList);
            // Rival starts only once this client is in the room, so Rival's Online2 tap joins that
            // room.
            n.Player("Rival", "tap Online2");
        }, Until(() => PhotonNetwork.playerList.Length == 2), () => Assert.Equal("Rival", PhotonNetwork.playerList[1].NickName));
    }

    [Fact]
    public void PreGame_ListsPlayers_CountsDownWhenFull_WaitsAgainWhenOneLeaves_CancelToMenu()
    {
        using var n = new Net();
        Process rival = null;
        n.Play("tap Online2", Until(() => PhotonNetwork.inRoom), () =>
        {
            Assert.True(Shown("Waiting"));
            Assert.Equal(new[] { PhotonNetwork.player.NickName }, Lines("Player"));
            rival = n.Player("Rival", "tap Online2");
        }, Until(() => Shown("Starting") && Text("Starting") != ""), () =>
        {
            // The countdown reads 4 or 5 depending on when the text is first seen after it
            // appears.
            Assert.Matches("^Game starts in [45] sec$", Text("Starting"));
            Assert.False(Shown("Waiting"));
            Assert.Equal(new[] { PhotonNetwork.player.NickName, "Rival" }.OrderBy(t => t), Lines("Player"));
            // Rival quits during the countdown, which should bring back the waiting state.
            Net.Send(rival, "quit");
        }, Until(() => Shown("Waiting")), () =>
        {
            Assert.False(Shown("Starting"));
            Assert.Equal(new[] { PhotonNetwork.player.NickName }, Lines("Player"));
        }, "tap Cancel", Scene("Menu"), () => Assert.False(PhotonNetwork.connected));
    }

    [Fact]
    public void Goal_ClaimedTwiceAtOnce_CountsOnceOnBothClients()
    {
        using var n = new Net();
        // Claimed half a second after kickoff, when both clients count the players' stats.
        n.Play(n.Match(Until(() => GameManager.Instance.MyCar && !GameManager.IsStartingGame), 0.5, () =>
        {
            // Both claims happen in the same frame; the assertions expect only one goal on each
            // client.
            GameManager.Instance.ClaimGoal(Team.Orange);
            GameManager.Instance.ClaimGoal(Team.Orange);
        }, 1.0, n.Shows("OrangeScore: "), () =>
        {
            Assert.Equal(1, GameManager.GetScore(Team.Orange));
            Assert.Equal("1", Text("OrangeScore"));
            Assert.Equal(PhotonNetwork.player.NickName + " scored!", Text("ScoreMessage"));
            // Rival's screen, requested through Shows after the claims, must also show a score of
            // 1.
            Assert.Contains("OrangeScore: 1", n.Out(n.Rival));
        }));
    }

    [Fact]
    public void PlayerLeaves_IsAnnounced_AndUnbalancedTeamsInterruptTheMatch()
    {
        using var n = new Net();
        // Quit is sent as the first step after the match is running.
        n.Play(n.Match(() => Net.Send(n.Rival, "quit"), Until(() => Text("MessageText") == "Rival disconnected"),
            Until(() => Text("MatchFinished") == "MATCH INTERRUPTED")));
    }

    [Fact]
    public void RemoteCarAndBall_FollowTheirOwner_TouchingTheBallTakesIt()
    {
        using var n = new Net();
        Vector3 start = default;
        // Matches the screen line of Rival's own car or of the ball; group 2 holds the
        // comma-separated position and group 3 the speed.
        var at = new Regex(@"^(car MY CAR|ball).* at \(([^)]*)\).* speed (\S*)", RegexOptions.Multiline);
        n.Play(n.Match(Until(() => GameManager.Instance.MyCar && !GameManager.IsStartingGame && Remote), () =>
        {
            // The remote car's position is recorded before Rival presses gas, to check later that
            // it moved.
            start = Remote.transform.position;
            // Rival drives for 1.5 s and then prints its screen, whose car and ball lines the next
            // condition waits for.
            Net.Send(n.Rival, "press Gas\nwait 1.5\nscreen");
        }, Until(() => at.Matches(n.Out(n.Rival)).Count == 2), () =>
        {
            // Rival's place and speed of its car, then of the ball; remote bodies are shown 0.1 s late.
            var m = at.Matches(n.Out(n.Rival)).Select(x => (x.Groups[2].Value + "," + x.Groups[3].Value).Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();
            Assert.True(Vector3.Distance(Remote.transform.position, start) > 3, "remote car did not move");
            // The tolerance is 0.5 plus 0.2 s of travel at the reported speed; a speed of 10
            // allows 2.5 units.
            Assert.True(Vector3.Distance(Remote.transform.position, new Vector3(m[0][0], m[0][1], m[0][2])) < 0.5f + 0.2f * m[0][3], "car off its owner's place");
            Assert.True(Vector3.Distance(BallTakeover.Instance.transform.position, new Vector3(m[1][0], m[1][1], m[1][2])) < 0.5f + 0.2f * m[1][3], "ball off its owner's place");
            Assert.False(BallTakeover.Instance.photonView.isMine);
            // Reads the private m_EngineRpm field of the remote car's audio component by
            // reflection.
            Assert.True((float)typeof(SCC_Audio).GetField("m_EngineRpm", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Remote.GetComponent<SCC_Audio>()) > 2000, "remote engine note did not rise");
            var ball = BallTakeover.Instance.transform.position;
            var my = GameManager.Instance.MyCar;
            // Puts this client's car 3 units on the +z side of the ball at height 0, moving at 10
            // toward it, so contact comes in about 0.3 s.
            my.transform.position = new Vector3(ball.x, 0, ball.z + 3);
            my.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, -10);
        }, Until(() => BallTakeover.Instance.photonView.isMine)));
    }

    [Fact]
    public void Nitro_ShowsOnTheOtherClientWhileItLasts()
    {
        using var n = new Net();
        // Waits for the start countdown to begin and to end, then 0.5 s more before adding boost
        // and pressing Nitro.
        n.Play(n.Match(Until(() => GameManager.IsStartingGame), Until(() => !GameManager.IsStartingGame), 0.5,
            () => GameManager.Instance.MyCar.GetComponent<CarBoost>().AddBoost(3), "press Nitro", 2.5, n.Shows("rpm nitro"), "release Nitro"));
    }

    [Fact]
    public void Stadium_IsTheSameForEveryClientOfARoom()
    {
        using var n = new Net();
        // Rival starts with no commands, and each round tells it what to tap.
        var steps = new List<object> { (Action)(() => n.Rival = n.Player("Rival", "")) };
        // Six rooms: Rival makes each, this client joins it, and Rival's screen shows the model it picked.
        foreach (int room in Enumerable.Range(1, 6))
            steps.AddRange(new object[] { (Action)(() => Net.Send(n.Rival, "tap Online4")), Until(() => n.Out(n.Server).Contains("create room room" + room + " ")),
                "tap Online4", Until(() => PhotonNetwork.playerList.Length == 2), n.Shows("stadium: "), (Action)(() =>
                {
                    // The stadium model shown on this client must equal the last one Rival
                    // printed.
                    Assert.Equal(Shown("Stadium1") ? "Stadium1" : "Stadium2", Regex.Matches(n.Out(n.Rival), "stadium: (.*)").Last().Groups[1].Value);
                    Net.Send(n.Rival, "tap Cancel\nwait 0.5");
                }), "tap Cancel", Until(() => Regex.Matches(n.Out(n.Server), "leave #\\d+ room room" + room + " ").Count == 2) });
        n.Play(steps.ToArray());
    }

    [Fact]
    public void GoingToTheBackgroundOnline_ReturnsToTheMenu()
    {
        using var n = new Net();
        // Sending the app to the background while in a room must land on the menu with the
        // connection closed.
        n.Play("tap Online2", Until(() => PhotonNetwork.inRoom), "pause", Scene("Menu"), () => Assert.False(PhotonNetwork.connected));
    }

    [Fact]
    public void ServerDown_ShowsTheErrorScene_WhoseMenuButtonGoesBack()
    {
        // Null starts no server, so the port in the settings has nothing behind it.
        using var n = new Net(null);
        n.Play("tap Online2", Scene("ErrorScene"), () => Assert.Equal("CONNECTION ERROR", Text("Error")), "tap Menu", Scene("Menu"));
    }

    [Fact]
    public void ServerFull_ShowsTheErrorScene()
    {
        // The server takes one client only, and Rival uses that slot.
        using var n = new Net("--max-clients 1");
        // Waiting for Rival's room makes sure Rival holds the slot before this client tries to
        // connect.
        n.Play(() => { n.Player("Rival", "tap Online2"); }, Until(() => n.Out(n.Server).Contains("create room")), "tap Online2", Scene("ErrorScene"));
    }
}
