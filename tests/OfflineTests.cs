using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CarSoccer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the example host offline: commands as a player types them, an Action runs between frames.
static class Game
{
    static Game()
    {
        if (Environment.GetEnvironmentVariable("PLAYERPREFS") == null)
            Environment.SetEnvironmentVariable("PLAYERPREFS", Path.Combine(Path.GetTempPath(), "carsoccer-tests-" + Environment.ProcessId + ".json"));
        Program.Register();
    }

    class Script : TextReader
    {
        readonly Queue<object> m_Steps;
        public Script(object[] steps) { m_Steps = new Queue<object>(steps); }
        public override string ReadLine()
        {
            while (m_Steps.Count > 0)
            {
                var s = m_Steps.Dequeue();
                if (s is Action a) a(); else return (string)s;
            }
            return null;
        }
    }

    public static string Play(params object[] steps)
    {
        Time.timeScale = 1;
        Random.InitState(7);
        var o = Console.Out;
        var w = new StringWriter();
        Console.SetOut(w);
        try { Program.Run(new Script(steps), false); }
        finally { Console.SetOut(o); }
        return w.ToString();
    }

    public static GameObject My { get { return GameObject.Find("MY CAR"); } }
    public static T Get<T>(string name) { return GameObject.Find(name).GetComponent<T>(); }
    public static string Text(string name) { return Get<Text>(name).text; }
    public static Vector3 Ball { get { return BallTakeover.Instance.transform.position; } }
    public static CarController[] Cars { get { return Object.FindObjectsOfType<CarController>(); } }
}

public class OfflineScratch
{
    readonly ITestOutputHelper o;
    public OfflineScratch(ITestOutputHelper o) { this.o = o; }
    void P(string s) { o.WriteLine(s); }
    [Fact]
    public void Explore()
    {
        Rigidbody rb = null;
        var steps = new List<object> { "tap Training1", "wait 4.5", (Action)(() => {
            foreach (var a in Object.FindObjectsOfType<AIDriver>()) a.Paused = true;
            rb = Game.My.GetComponent<Rigidbody>();
            Game.My.transform.position = new Vector3(0, 2, -30); Game.My.transform.rotation = Quaternion.Euler(0, 0, 180); rb.velocity = Vector3.zero; rb.angularVelocity = Vector3.zero; }) };
        for (int i = 0; i < 40; i++) { steps.Add("wait 0.1"); steps.Add((Action)(() => P(Time.time + " " + Game.My.transform.position + " up " + Game.My.transform.up + " v " + rb.velocity + " w " + rb.angularVelocity))); }
        var s = Game.Play(steps.ToArray());
        P(s);
    }
}
