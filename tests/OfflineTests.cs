/*
 * Runs the game host offline and checks menus, the shop, options, match flow, driving and the HUD
 * by scripted input. Game.Play wraps a list of steps in a Script, a TextReader that Program.Run
 * reads line by line; on each read, Actions run in order until a string or Func<string> is
 * reached, so assertions run between the commands the host reads. Console output is captured in
 * Out for the length of each Play and returned. Each OfflineTests instance first calls Reset to
 * write fresh player prefs, time scale and random seed. Test parallelism is turned off because
 * Console, prefs and the engine's static state are shared by every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CarSoccer;
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the example host offline on a fixed step: a string is a player's command, an Action runs
// between frames, a Func<string> gives a command computed at that moment.
static class Game
{
    /// <summary>
    /// Points PLAYERPREFS at a JSON file in the temp folder named with the process id, unless the
    /// variable is already set, before calling Program.Register.
    /// </summary>
    static Game()
    {
        if (Environment.GetEnvironmentVariable("PLAYERPREFS") == null)
            Environment.SetEnvironmentVariable("PLAYERPREFS", Path.Combine(Path.GetTempPath(), "carsoccer-tests-" + Environment.ProcessId + ".json"));
        Program.Register();
    }

    /// <summary>
    /// On each ReadLine, Actions are run and dropped until a string is returned as is or a
    /// Func&lt;string&gt; is called for one; once the queue is empty, null ends the input. A step
    /// of any other type makes the string cast throw InvalidCastException.
    /// </summary>
    class Script : TextReader
    {
        readonly Queue<object> m_Steps;
        public Script(object[] steps) { m_Steps = new Queue<object>(steps); }
        public override string ReadLine()
        {
            while (m_Steps.Count > 0)
            {
                var s = m_Steps.Dequeue();
                if (s is Action a) a();
                else return s is Func<string> f ? f() : (string)s;
            }
            return null;
        }
    }

    /// <summary>
    /// Replaced by each Play, and readable during the run, so a Do step can see the output printed
    /// so far, as the ad count in Job07 does.
    /// </summary>
    public static StringWriter Out;

    // A new player: no coins, car 0 selected, nick Tester, default options.
    public static void Reset()
    {
        PlayerPrefs.SetInt("coins", 0);
        PlayerPrefs.SetInt("skin", 0);
        PlayerPrefs.SetString("nick", "Tester");
        PlayerPrefs.SetFloat("volume", 1);
        PlayerPrefs.SetInt("quality", -1);
        // Clears the 24 keys p_0 through p_23.
        for (int i = 0; i < 24; i++) PlayerPrefs.SetInt("p_" + i, 0);
        Time.timeScale = 1;
        // Seeds UnityEngine.Random with 7, so random draws repeat from run to run.
        Random.InitState(7);
    }

    /// <summary>
    /// Console.Out is swapped for a new StringWriter and restored in finally, even when an
    /// assertion in a Do step throws, so a failed test does not leave output redirected.
    /// </summary>
    public static string Play(params object[] steps)
    {
        var o = Console.Out;
        Console.SetOut(Out = new StringWriter());
        try { Program.Run(new Script(steps), false); }
        finally { Console.SetOut(o); }
        return Out.ToString();
    }

    public static object Do(Action a) { return a; }
    /// <summary>
    /// The command is built when the host reads it, not when Play is called, so seconds() sees the
    /// clock at that moment; negatives become 0 and InvariantCulture keeps a dot, so 1.5 gives
    /// "wait 1.5".
    /// </summary>
    public static object Wait(Func<double> seconds) { return (Func<string>)(() => "wait " + Math.Max(0, seconds()).ToString(System.Globalization.CultureInfo.InvariantCulture)); }
    // Kickoff comes at most 4.1 s after a Training tap.
    public const string Kickoff = "wait 4.5";

    public static GameObject My { get { return GameObject.Find("MY CAR"); } }
    public static Rigidbody Body(GameObject go) { return go.GetComponent<Rigidbody>(); }
    public static T Get<T>(string name) { return GameObject.Find(name).GetComponent<T>(); }
    public static string Text(string name) { return Get<Text>(name).text; }
    public static Transform Ball { get { return BallTakeover.Instance.transform; } }
    public static AIDriver[] Bots { get { return Object.FindObjectsOfType<AIDriver>().Where(a => a.enabled).ToArray(); } }
    // Takes the bots off the pitch and the ball out of the way: only the player's car moves.
    public static void Solo()
    {
        foreach (var b in Bots) b.gameObject.SetActive(false);
        Ball.position = new Vector3(25, 1.2f, 0);
    }
    // Brings the match's end forward: the clock then runs out through GameManager.Update.
    public static void EndIn(double seconds)
    {
        // Sets the private m_EndTime through reflection to PhotonNetwork.time plus seconds; if the
        // field were not found, GetField would return null and SetValue would throw
        // NullReferenceException.
        typeof(GameManager).GetField("m_EndTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(GameManager.Instance, PhotonNetwork.time + seconds);
    }
    /// <summary>
    /// Passes when a and b are at most d apart, 0.01 by default; the failure message shows both
    /// vectors.
    /// </summary>
    public static void Near(Vector3 a, Vector3 b, float d = 0.01f) { Assert.True(Vector3.Distance(a, b) <= d, a + " != " + b); }
}

public class OfflineTests
{
    /// <summary>
    /// xunit creates a new instance for each test, so every test starts from Reset.
    /// </summary>
    public OfflineTests() { Reset(); }

    [Fact]
    public void Job01_TrainingMatchAgainstBots()
    {
        var s = Play("tap Training2", "wait 6", "screen");
        Assert.Contains("scene: MainScene", s);
        Assert.Matches(@"Clock: 04:5\d", s);
        // Screen lines starting with "car " list every car: the player's MY CAR line plus three
        // bots named Car(Clone), four in all for Training2.
        var cars = s.Split('\n').Where(l => l.StartsWith("car ")).ToArray();
        Assert.Equal(4, cars.Length);
        Assert.Single(cars, l => l.StartsWith("car MY CAR: Tester Blue"));
        Assert.Equal(3, cars.Count(l => l.StartsWith("car Car(Clone): ")));
    }

    [Fact]
    public void Job03_CarShop()
    {
        // With 0 coins, the test expects Prev from car 0 to show car 23, priced from its CarParams
        // but not affordable.
        var p = CarParams.Load(23);
        Play("tap Cars", "tap Prev", Do(() =>
        {
            Assert.Equal("PRICE: " + p.Price + " COINS", Text("Price"));
            Assert.Equal("NOT ENOUGH COINS", Text("PurchaseText"));
            Assert.Equal("COINS: 0", Text("Coins"));
            // Each stat bar is half its multiplier, compared to 4 decimals, so a multiplier of 1.2
            // must give a fill of 0.6.
            Assert.Equal(p.AccelerationMultiplier / 2, Get<Image>("Acceleration").fillAmount, 4);
            Assert.Equal(p.MaxSpeedMultiplier / 2, Get<Image>("MaxSpeed").fillAmount, 4);
            Assert.Equal(p.BrakeMultiplier / 2, Get<Image>("Brakes").fillAmount, 4);
        }), "menu CarSelection add money", Do(() => Assert.Equal("COINS: 100", Text("Coins"))), "tap Next", Do(() =>
        {
            // Next goes back to car 0, which must be free and already owned.
            Assert.Equal("PRICE: FREE", Text("Price"));
            Assert.Equal("OWNED", Text("PurchaseText"));
        }));
        // The 100 coins added through the menu command are still there after the host stops.
        Assert.Equal(100, Shop.Coins);
    }

    [Fact]
    public void Job04_OptionsSavedAndApplied()
    {
        // Reset stores quality -1, so the dropdown must start at whatever level QualitySettings
        // reports.
        Play("tap Options", Do(() => Assert.Equal(QualitySettings.GetQualityLevel(), Get<Dropdown>("Quality").value)), "set Volume 0.25", "set Quality 1", Do(() =>
        {
            Assert.Equal(0.25f, AudioListener.volume);
            Assert.Equal(1, QualitySettings.GetQualityLevel());
            // Volume and quality are changed here so that the next checks prove loading Training1
            // reapplies the saved 0.25 and level 1, not values left over.
            AudioListener.volume = 1;
            QualitySettings.SetQualityLevel(5);
        }), "tap Close", "tap Training1", "wait 0.1", Do(() =>
        {
            Assert.Equal(0.25f, AudioListener.volume);
            Assert.Equal(1, QualitySettings.GetQualityLevel());
        }));
        // A second Play, with a new Out, must show the options page with the saved values.
        var s = Play("tap Options", "screen");
        Assert.Contains("Volume: 0.25", s);
        Assert.Contains("Quality: Low", s);
    }

    [Fact]
    public void Job05_Nickname()
    {
        // Written before Play, so the Options page must show Ann read from prefs.
        PlayerPrefs.SetString("nick", "Ann");
        Play("tap Options", Do(() => Assert.Equal("Ann", Get<InputField>("Nick").text)),
            "type Nick Bob", "tap Close", "tap Training1", "wait 0.5", Do(() => Assert.Equal("Bob", PhotonNetwork.player.NickName)));
        // The typed nick outlives the run in prefs, as well as naming the network player.
        Assert.Equal("Bob", PlayerPrefs.GetString("nick"));
    }

    [Fact]
    public void Job06_SocialLinks()
    {
        // Only OpenURL lines are kept; the four taps must give four distinct URLs, each holding
        // exactly one of the site strings.
        var urls = Play("tap Facebook", "tap Youtube", "tap GPlus", "tap MoreGames").Split('\n').Where(l => l.StartsWith("OpenURL ")).ToArray();
        Assert.Equal(4, urls.Distinct().Count());
        foreach (var site in new[] { "facebook.com", "youtube.com", "plus.google.com", "market://" })
            Assert.Single(urls, u => u.Contains(site));
    }

    [Fact]
    public void Job07_AdsAfterALevelLoads()
    {
        // Reads the Out of the Play still running, so each Do counts the ads printed up to that
        // moment.
        Func<int> ads = () => Out.ToString().Split('\n').Count(l => l.StartsWith("Advertisement shown"));
        // After 16 s in the menu, no ad shows 0.4 s into the first Training1 load but one shows by
        // 0.6 s; a reload within about 3 s shows none, while after 14 s more a third load shows
        // the second.
        Play("wait 16", "tap Training1", "wait 0.4", Do(() => Assert.Equal(0, ads())), "wait 0.2", Do(() =>
        {
            Assert.Equal(1, ads());
            Assert.Single(Object.FindObjectsOfType<Reklamy>());
        }), "tap Pause", "tap Quit", "wait 1", "tap Training1", "wait 2", Do(() => Assert.Equal(1, ads())), "wait 14", "tap Pause", "tap Quit", "wait 1", "tap Training1", "wait 1", Do(() => Assert.Equal(2, ads())));
    }

    [Fact]
    public void Job09_KickoffAndRounds()
    {
        // Set in the first Do and read by later steps of the same Play.
        Vector3 spawn = default;
        double goal = 0;
        Play("tap Training1", "wait 1", Do(() =>
        {
            Assert.True(GameManager.IsStartingGame);
            Assert.Matches("^[1-4]$", Text("CountDownText"));
            Assert.Equal(Team.Blue, GameManager.GetTeam(PhotonNetwork.player));
            // The player's spawn is the point whose Id equals the custom property S, held as a
            // byte.
            spawn = SpawnPoint.All.Single(p => p.Id == (byte)PhotonNetwork.player.CustomProperties["S"]).transform.position;
            Near(spawn, My.transform.position, 0.1f);
            // Scaling by (1, 0, 1) drops the height, so only the ball's x and z must be at the
            // centre.
            Near(Vector3.zero, Vector3.Scale(Ball.position, new Vector3(1, 0, 1)));
        }), "press Gas", "wait 0.5", Do(() => Near(spawn, My.transform.position, 0.1f)), "wait 3", "release Gas", Do(() =>
        {
            Assert.False(GameManager.IsStartingGame);
            // 3.5 s after the first check the countdown is over, and the car, held at its spawn
            // while it ran, has driven over 1 m forward in z.
            Assert.True(My.transform.position.z > spawn.z + 1);
            Solo();
            // The Wait below reads goal + 7.9 - time right after this Do, so it waits about 7.9 s;
            // the next kickoff countdown must be running then and over 1.2 s later.
            goal = PhotonNetwork.time;
            GameManager.Instance.ProcessGoalSinglePlayer(Team.Orange, My.GetComponent<PhotonView>().viewID);
        }), Wait(() => goal + 7.9 - PhotonNetwork.time), Do(() =>
        {
            Assert.True(GameManager.IsStartingGame);
            Near(spawn, My.transform.position, 0.1f);
            Near(Vector3.zero, Vector3.Scale(Ball.position, new Vector3(1, 0, 1)));
        }), "wait 1.2", Do(() => Assert.False(GameManager.IsStartingGame)));
    }

    [Fact]
    public void Job10_DrivingWithTouchControls()
    {
        Play("tap Training1", Kickoff, Do(Solo), "press Gas", "wait 1.5", Do(() =>
        {
            // After 1.5 s of gas the car is past z = -25 and still faces +z within 0.01; 0.5 s of
            // Left must then turn it so forward.x is below -0.2, and 3 s of Brake must leave it
            // moving backwards.
            Assert.True(My.transform.position.z > -25);
            Near(Vector3.forward, My.transform.forward);
        }), "press Left", "wait 0.5", Do(() => Assert.True(My.transform.forward.x < -0.2f)),
            "release Left", "release Gas", "press Brake", "wait 3", Do(() => Assert.True(Vector3.Dot(Body(My).velocity, My.transform.forward) < 0)));
    }

    [Fact]
    public void Job11_JumpsAndRighting()
    {
        // vy holds the vertical speed 0.4 s after the first jump; a second tap must add over 4 m/s
        // to it.
        float vy = 0;
        Play("tap Training1", Kickoff, Do(Solo), "press Jump", "wait 0.1", "release Jump", Do(() => Assert.True(My.transform.position.y > 0.3f)),
            "wait 0.3", Do(() => vy = Body(My).velocity.y), "press Jump", "wait 0.02", "release Jump", Do(() => Assert.True(Body(My).velocity.y > vy + 4)),
            "wait 3", "press Gas", "wait 1", "press Jump", "wait 0.02", "release Jump", "release Gas", Do(() =>
            {
                // A jump with gas held must be recorded as a forward jump within the last 0.1 s.
                Assert.InRange(Time.time - My.GetComponent<CarController>().LastForwardJumpTime, 0, 0.1f);
                Assert.True(Body(My).velocity.y > 3);
            }), "wait 3", Do(() =>
            {
                // The car is put upside down, 2 m up and at rest; 8 s later its up vector must
                // point mostly upward, with y above 0.7.
                My.transform.position = new Vector3(0, 2, -30);
                My.transform.rotation = Quaternion.Euler(0, 0, 180);
                Body(My).velocity = Body(My).angularVelocity = Vector3.zero;
            }), "wait 8", Do(() => Assert.True(My.transform.up.y > 0.7f, My.transform.up.ToString())));
    }

    [Fact]
    public void Job12_Nitro()
    {
        Play("tap Training1", Kickoff, Do(() =>
        {
            Solo();
            // Assert.False goes through the implicit bool of the found object, so it passes when
            // Find gives null, meaning no bar is shown.
            Assert.False(GameObject.Find("NitroBar"));
            My.GetComponent<CarBoost>().AddBoost(3);
            Assert.Equal(1, Get<Image>("NitroFill").fillAmount);
        }), "press Nitro", "wait 1", Do(() =>
        {
            // One second of nitro must leave the bar between 0.6 and 0.7 full and the car above 15
            // m/s, with its Nitro child active; 2.2 s more must hide the bar.
            Assert.InRange(Get<Image>("NitroFill").fillAmount, 0.6f, 0.7f);
            Assert.True(Body(My).velocity.magnitude > 15);
            Assert.True(My.transform.Find("Nitro").gameObject.activeSelf);
        }), "wait 2.2", Do(() => Assert.False(GameObject.Find("NitroBar"))));
    }

    [Fact]
    public void Job13_BoostPickupOffline()
    {
        // After 22 s a pickup must exist; placing the car on it must remove the pickup within 0.1
        // s and fill nitro to 1.
        Play("tap Training1", Kickoff, Do(Solo), "wait 22", Do(() =>
        {
            var pickup = Object.FindObjectOfType<BoostPickup>();
            Assert.False(GameObject.Find("NitroBar"));
            My.transform.position = pickup.transform.position;
        }), "wait 0.1", Do(() =>
        {
            Assert.Null(Object.FindObjectOfType<BoostPickup>());
            Assert.Equal(1, Get<Image>("NitroFill").fillAmount);
        }));
    }

    [Fact]
    public void Job14_BallContactOffline()
    {
        var audio = (AudioSource)null;
        Play("tap Training1", Kickoff, Do(() =>
        {
            Solo();
            Ball.position = My.transform.position + new Vector3(0, 1.2f, 3);
            audio = Ball.GetComponent<AudioSource>();
            // With the clip cleared, a non-null clip afterwards shows the touch gave the ball a
            // sound.
            audio.clip = null;
        }), "press Gas", "wait 1", "release Gas", Do(() =>
        {
            Assert.Equal(My.GetComponent<PhotonView>().viewID, BallTakeover.LastTouchViewIdOffline);
            // The ball, put 3 m ahead, must be hit and leave faster in z than the car by over 3
            // m/s.
            Assert.True(Body(Ball.gameObject).velocity.z > Body(My).velocity.z + 3);
            Assert.NotNull(audio.clip);
        }));
    }

    [Fact]
    public void Job15_GoalOffline()
    {
        Play("tap Training1", Kickoff, Do(() =>
        {
            Solo();
            Ball.position = My.transform.position + new Vector3(0, 1.2f, 3);
        }), "press Gas", "wait 0.5", "release Gas", Do(() =>
        {
            // The player touched the ball last, so moving it into the orange goal must score for
            // Blue and credit Tester.
            Ball.position = GameObject.Find("OrangeGoal").transform.position;
            Body(Ball.gameObject).velocity = Vector3.zero;
        }), "wait 1", Do(() =>
        {
            Assert.Equal("1", Text("BlueScore"));
            Assert.Equal("0", Text("OrangeScore"));
            Assert.Equal("Tester scored!", Text("ScoreMessage"));
            Assert.Equal(1, GameManager.Instance.GetStats().Single(i => i.IsLocal).Goals);
        }));
    }

    [Fact]
    public void Job16_Clock()
    {
        Play("tap Training1", Kickoff, Do(() =>
        {
            Solo();
            var t = GameManager.TimeToEnd;
            // TimeToEnd is fractional, so the clock may show it rounded down or up: 289.4 s may
            // read 04:49 or 04:50.
            Assert.Contains(Text("Clock"), new[] { Math.Floor(t), Math.Ceiling(t) }.Select(x => TimeSpan.FromSeconds(x).ToString("mm\\:ss")));
            Assert.Matches(@"^04:5\d$", Text("Clock"));
        }), Wait(() => GameManager.TimeToEnd - 59), Do(() => Assert.Equal("ONE MINUTE LEFT!", Text("MessageText"))),
            Wait(() => GameManager.TimeToEnd - 29), Do(() => Assert.Equal("30 SECONDS LEFT!", Text("MessageText"))),
            Wait(() => GameManager.TimeToEnd + 0.05), Do(() =>
            {
                // 0.05 s after the time runs out the match is Finished, the clock reads 00:00 and
                // MY CAR is gone, so My gives null.
                Assert.Equal(GameManager.Status.Finished, GameManager.State);
                Assert.Equal("00:00", Text("Clock"));
                Assert.Null(My);
            }));
    }

    [Fact]
    public void Job17_EndScreenOffline()
    {
        var s = Play("tap Training1", Kickoff, Do(() =>
        {
            // A Blue goal by the player, then the end moved to 0.5 s ahead, so the end screen is
            // up after the 1.2 s wait.
            GameManager.Instance.ProcessGoalSinglePlayer(Team.Blue, My.GetComponent<PhotonView>().viewID);
            EndIn(0.5);
        }), "wait 1.2", "screen", "tap Menu", "wait 0.1", "screen");
        Assert.Contains("Result: TEAM BLUE WON 1 : 0\n", s);
        Assert.Contains("EarnedCoins: NO COINS EARNED (TRAINING MODE)", s);
        // The player's row comes first, with 1 goal and a score of 100, followed by another name.
        Assert.Contains("Name: Tester\nGoals: 1\nScore: 100\nName: ", s);
        Assert.Contains("scene: Menu", s);
        // Training earns nothing, so coins stay at Reset's 0.
        Assert.Equal(0, Shop.Coins);
    }

    [Fact]
    public void Job19_PauseMenuOffline()
    {
        float z = 0;
        Play("tap Training1", Kickoff, Do(Solo), "press Gas", "tap Pause", Do(() =>
        {
            // Pause sets timeScale to 0 and pauses audio; during a 1 s wait with Gas still held, z
            // must not change.
            Assert.Equal(0, Time.timeScale);
            Assert.True(AudioListener.pause);
            z = My.transform.position.z;
        }), "wait 1", Do(() => Assert.Equal(z, My.transform.position.z)), "tap Resume", "wait 1", Do(() =>
        {
            Assert.Equal(1, Time.timeScale);
            Assert.False(AudioListener.pause);
            // After Resume the same held Gas must move the car over 1 m.
            Assert.True(My.transform.position.z > z + 1);
        }), "release Gas", "tap Pause", "tap Quit", "wait 0.1", Do(() => Assert.Equal("Menu", Application.loadedLevelName)));
    }

    [Fact]
    public void Job22_NameLabelsFollowOtherCars()
    {
        Play("tap Training1", "wait 6", "tap Pause", "wait 0.1", Do(() =>
        {
            var bot = Bots.Single();
            var labels = Object.FindObjectsOfType<Text>().Where(t => t.name == "Nick").ToArray();
            // Labels are Nick texts whose parent RectTransform is what moves; the bot has one and
            // the player none.
            var label = labels.Single(t => t.text == bot.Nick).transform.parent.GetComponent<RectTransform>();
            Assert.DoesNotContain(labels, t => t.text == "Tester");
            var v = Camera.main.WorldToViewportPoint(bot.transform.position + new Vector3(0, 2.5f, 0));
            // The label must sit at the viewport point 2.5 m above the bot scaled to 1920 by 1080,
            // within 1, so viewport (0.5, 0.6) gives (960, 648).
            Near(new Vector3(v.x * 1920, v.y * 1080), label.anchoredPosition, 1);
            Assert.True(Vector3.Distance(bot.transform.position, new Vector3(0, 0, 30)) > 5);
        }));
    }

    [Fact]
    public void Job23_BotsChaseTheBall()
    {
        Play("tap Training1", Kickoff, "wait 1.5", Do(() =>
        {
            var bot = Bots.Single().transform;
            // 1.5 s after kickoff the single bot is within 20 m of the ball and below z = 25.
            Assert.True(Vector3.Distance(bot.position, Ball.position) < 20);
            Assert.True(bot.position.z < 25);
        }));
    }

    [Fact]
    public void Job25_Camera()
    {
        Play("tap Training1", Kickoff, Do(() =>
        {
            var group = Object.FindObjectOfType<CinemachineTargetGroup>();
            // The target group holds exactly the car and then the ball; the free-look camera looks
            // at the group and follows CamTarget, with the main camera within 0.5 of it.
            Assert.Equal(new[] { My.transform, Ball }, group.m_Targets.Select(t => t.target));
            var look = Object.FindObjectOfType<CinemachineFreeLook>();
            Assert.Same(group.transform, look.LookAt);
            Assert.Same(My.transform.Find("CamTarget"), look.Follow);
            // Each Camera press toggles LookAt: the first moves it off the group, the second
            // brings it back.
            Near(look.Follow.position, Camera.main.transform.position, 0.5f);
        }), "press Camera", "wait 0.05", Do(() => Assert.NotSame(Object.FindObjectOfType<CinemachineTargetGroup>().transform, Object.FindObjectOfType<CinemachineFreeLook>().LookAt)),
            "press Camera", "wait 0.05", Do(() => Assert.Same(Object.FindObjectOfType<CinemachineTargetGroup>().transform, Object.FindObjectOfType<CinemachineFreeLook>().LookAt)));
    }

    [Fact]
    public void Job27_SkinAndTuning()
    {
        // Skin 5 is stored before Play, so every car with a CarController must wear carbody_5.
        PlayerPrefs.SetInt("skin", 5);
        var p = CarParams.Load(5);
        var prefab = Resources.Load<GameObject>("Car").GetComponent<SCC_Drivetrain>();
        Play("tap Training1", "wait 1", Do(() =>
        {
            foreach (var car in Object.FindObjectsOfType<CarSkin>().Where(c => c.GetComponent<CarController>()))
                Assert.Equal("carbody_5", car.TargetRenderer.sharedMaterial.name);
            var d = My.GetComponent<SCC_Drivetrain>();
            // Drivetrain values are the prefab's times car 5's multipliers, so torque 400 with a
            // multiplier of 1.1 must be 440, compared to 2 decimals.
            Assert.Equal(prefab.engineTorque * p.AccelerationMultiplier, d.engineTorque, 2);
            Assert.Equal(prefab.maximumSpeed * p.MaxSpeedMultiplier, d.maximumSpeed, 2);
            Assert.Equal(prefab.brakeTorque * p.BrakeMultiplier, d.brakeTorque, 2);
        }));
    }

    [Fact]
    public void Job28_BoundsCenter()
    {
        // The bounds centre must equal the point 0.9 up in the car's local space, within 0.001.
        Play("tap Training1", "wait 1", Do(() =>
            Near(My.transform.TransformPoint(new Vector3(0, 0.9f, 0)), RCC_GetBounds.GetBoundsCenter(My.transform), 0.001f)));
    }
}
