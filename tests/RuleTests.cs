/*
 * Tests game rules offline: the interpolation ring and clock offset are called directly, while
 * team assignment, bots, end-screen stats, the shop and nick handling run through Game's Play and
 * Do helpers, which drive the game with command lines. Private members are reached by reflection
 * using kPrivate. ButtonProbe records input states frame by frame for the button test. The
 * constructor calls Reset, and xUnit builds a new instance for each test, so every test starts
 * from a reset game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CarSoccer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;

// Sees UniversalInput from inside a frame, after TouchControls' Update and before the LateUpdates.
class ButtonProbe : MonoBehaviour
{
    /// <summary>
    /// Each Update adds one entry to all three lists, so index i is the same frame in each.
    /// </summary>
    public readonly List<bool> JumpDown = new List<bool>(), JumpHeld = new List<bool>(), NitroDown = new List<bool>();
    void Update()
    {
        JumpDown.Add(UniversalInput.GetButtonDown("Jump"));
        JumpHeld.Add(UniversalInput.GetButton("Jump"));
        NitroDown.Add(UniversalInput.GetButtonDown("Nitro"));
    }
}

public class RuleTests
{
    public RuleTests() { Reset(); }

    const BindingFlags kPrivate = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

    [Fact]
    public void InterpolatorRingInterpolationAndExtrapolation()
    {
        var ip = new Interpolator();
        for (int i = 0; i < 20; i++)
        {
            var s = ip.AddState();
            s.Timestamp = i;
            s.Position = new Vector3(i, 0, 0);
            s.Rotation = Quaternion.Euler(0, i * 10, 0);
            s.Velocity = new Vector3(0, 0, i);
        }
        // The ring holds the newest 15 states (5..19); before the oldest: the oldest, to extrapolate.
        var r = ip.GetInterpolatedState(4.5f);
        Assert.True(r.ShouldExtrapolate);
        Assert.Equal(new Vector3(5, 0, 0), r.Position);
        // Between two states, also across the ring's end (14 -> 15) and in the newest pair.
        foreach (float t in new[] { 5.25f, 14.5f, 18.75f })
        {
            r = ip.GetInterpolatedState(t);
            Assert.False(r.ShouldExtrapolate);
            Near(new Vector3(t, 0, 0), r.Position, 1e-3f);
            Near(Quaternion.Euler(0, t * 10, 0) * Vector3.forward, r.Rotation * Vector3.forward, 1e-3f);
            // Target velocity comes from the later state of the pair: 5.25 gives 6 and 14.5 gives
            // 15.
            Assert.Equal(new Vector3(0, 0, MathF.Ceiling(t)), r.TargetVelocity);
        }
        // Past the newest: the newest state and how far past it.
        r = ip.GetInterpolatedState(21);
        Assert.True(r.ShouldExtrapolate);
        Assert.Equal(new Vector3(19, 0, 0), r.Position);
        Assert.Equal(new Vector3(0, 0, 19), r.TargetVelocity);
        // 21 minus the newest timestamp 19 leaves 2.
        Assert.Equal(2, r.TimeReminder, 4);
        // The clock offset: the first sample as is, then each sample weighs 10%.
        ip.UpdateTimeOffset(12, 10);
        Assert.Equal(2, ip.LocalTimeOffset, 4);
        ip.UpdateTimeOffset(13, 10);
        // The sample 13 − 10 = 3 weighs 10%: 0.9 × 2 + 0.1 × 3 = 2.1.
        Assert.Equal(2.1f, ip.LocalTimeOffset, 4);
    }

    [Fact]
    public void TeamsAlternateSpawnPointsAndBalance()
    {
        Play("tap Training1", "wait 0.1", Do(() =>
        {
            // Five more players in the offline room (the Photon stand-in keeps them internal).
            var players = (List<PhotonPlayer>)typeof(Room).GetField("m_Players", kPrivate).GetValue(PhotonNetwork.room);
            for (int id = 2; id <= 6; id++)
                players.Add((PhotonPlayer)Activator.CreateInstance(typeof(PhotonPlayer), kPrivate, null, new object[] { false, id, "P" + id }, null));
            var all = players.ToArray();
            // The method is private and static, so it is invoked with a null instance and no
            // arguments.
            typeof(GameManager).GetMethod("AssignTeamsAndSpawnPoints", kPrivate).Invoke(null, null);
            Assert.Equal(new[] { Team.Blue, Team.Orange, Team.Blue, Team.Orange, Team.Blue, Team.Orange }, all.Select(GameManager.GetTeam));
            // Spawn point ids follow the list order, 0 for the first player up to 5 for the sixth.
            Assert.Equal(new byte[] { 0, 1, 2, 3, 4, 5 }, all.Select(p => (byte)p.CustomProperties["S"]));
            Assert.All(all, p => Assert.Equal(GameManager.GetTeam(p), SpawnPoint.All.Single(s => s.Id == (byte)p.CustomProperties["S"]).Team));

            // Rebuilds the list from the first teams.Length players, giving each the team its
            // letter names.
            Func<string, bool> balanced = teams =>
            {
                players.Clear();
                for (int i = 0; i < teams.Length; i++)
                {
                    all[i].CustomProperties["T"] = teams[i] == 'B' ? Team.Blue : Team.Orange;
                    players.Add(all[i]);
                }
                return (bool)typeof(GameManager).GetMethod("IsGameBalanced", kPrivate).Invoke(null, null);
            };
            // Each accepted case has both teams present with sizes within one of each other; each
            // rejected case lacks a team or differs by two.
            foreach (var ok in new[] { "BO", "OB", "BBO", "OOB", "BBBOO", "BBBOOO" })
                Assert.True(balanced(ok), ok);
            foreach (var bad in new[] { "B", "O", "BB", "OOO", "BBBO", "OOOOBB" })
                Assert.False(balanced(bad), bad);
        }));
    }

    [Fact]
    public void TrainingBotCountsAndTheirSpawnPoints()
    {
        // Training3 with one second for the bots to spawn.
        Play("tap Training3", "wait 1", Do(() =>
        {
            var bots = Bots;
            Assert.Equal(2, bots.Count(b => b.Team == Team.Blue));
            Assert.Equal(3, bots.Count(b => b.Team == Team.Orange));
            // Single fails unless each bot stands within 0.2 of exactly one spawn point.
            var points = bots.Select(b => SpawnPoint.All.Single(p => Vector3.Distance(p.transform.position, b.transform.position) < 0.2f)).ToArray();
            Assert.Equal(bots.Select(b => b.Team), points.Select(p => p.Team));
            Assert.Equal(5, points.Distinct().Count());
            // No bot may stand on the spawn point assigned to this player.
            Assert.DoesNotContain(points, p => p.Id == (byte)PhotonNetwork.player.CustomProperties["S"]);
        }));
    }

    [Fact]
    public void EndScreenResultAndStatOrder()
    {
        var s = Play("tap Training2", "wait 1", Do(() =>
        {
            // Bot nicks are random: name them before the kickoff registers their stats.
            var orange = Bots.Where(b => b.Team == Team.Orange).ToArray();
            orange[0].Nick = "Ora";
            orange[1].Nick = "Orb";
            Bots.Single(b => b.Team == Team.Blue).Nick = "Blu";
        }), Kickoff, Do(() =>
        {
            // "Tester" maps to this player's car, and any other nick to the bot with that nick.
            Func<string, int> view = nick => (nick == "Tester" ? My : Bots.Single(b => b.Nick == nick).gameObject).GetComponent<PhotonView>().viewID;
            GameManager.Instance.ProcessGoalSinglePlayer(Team.Blue, view("Blu"));
            GameManager.Instance.ProcessGoalSinglePlayer(Team.Orange, view("Ora"));
            GameManager.Instance.ProcessGoalSinglePlayer(Team.Orange, view("Ora"));
            // Tester's goal for Orange is reported as an own goal.
            GameManager.Instance.ProcessGoalSinglePlayer(Team.Orange, view("Tester"));
            Assert.Equal("Tester scored an own goal", Text("ScoreMessage"));
            EndIn(0.5);
        }), "wait 1.2", "screen");
        // Most goals first, then fewer own goals; an own goal costs 200.
        Assert.Contains("Name: Ora\nGoals: 2\nScore: 200\nName: Blu\nGoals: 1\nScore: 100\nName: Orb\nGoals: 0\nScore: 0\nName: Tester\nGoals: 0\nScore: -200\n", s);
        // Orange's 3 are Ora's two goals plus the own goal; Blue's 1 is Blu's goal.
        Assert.Contains("Result: TEAM ORANGE WON 3 : 1\n", s);
        // A Training1 match ended with no goals reports a draw.
        Assert.Contains("Result: DRAW 0 : 0\n", Play("tap Training1", Kickoff, Do(() => EndIn(0.5)), "wait 1.2", "screen"));
    }

    [Fact]
    public void ShopPurchaseAndSelection()
    {
        // Coins are set to exactly car 1's price.
        int price = CarParams.Load(1).Price;
        Shop.Coins = price;
        // Car 2 is not bought with that amount: coins and ownership stay the same.
        Shop.PurchaseCar(2);
        Assert.Equal(price, Shop.Coins);
        Assert.False(Shop.IsCarPurchased(2));
        // Next moves from the selected car 0 to car 1, which is not yet owned.
        Play("tap Cars", "tap Next", Do(() =>
        {
            Assert.Equal("PURCHASE", Text("PurchaseText"));
            Assert.Equal("CANCEL", Text("BackText"));
        }), "tap Purchase", Do(() =>
        {
            Assert.Equal(0, Shop.Coins);
            Assert.True(Shop.IsCarPurchased(1));
            Assert.Equal("OWNED", Text("PurchaseText"));
            Assert.False(Get<Button>("Purchase").interactable);
            Assert.Equal("SELECT", Text("BackText"));
        }), "tap Back", Do(() => Assert.Equal(1, CarSelectionUI.SelectedCarId)),
            "tap Cars", "tap Next", "tap Back", Do(() => Assert.Equal(1, CarSelectionUI.SelectedCarId)),
            "tap Cars", "tap Prev", "tap Back", Do(() => Assert.Equal(0, CarSelectionUI.SelectedCarId)));
    }

    [Fact]
    public void NickBlankIgnoredRandomWhenUnset()
    {
        // A blank stored nick counts as unset.
        PlayerPrefs.SetString("nick", " ");
        string nick = null;
        Play("tap Options", Do(() =>
        {
            nick = Get<InputField>("Nick").text;
            Assert.Matches(@"^player\d{1,4}$", nick);
            // Typing a lone space next must leave the stored nick unchanged.
            Assert.Equal(nick, Options.NickName);
        }), "type Nick  ", Do(() => Assert.Equal(nick, PlayerPrefs.GetString("nick"))));
    }

    [Fact]
    public void ButtonsGoDownForOneFrameAndJumpIsUpAgain()
    {
        ButtonProbe probe = null;
        Play("tap Training1", Kickoff, Do(() =>
        {
            // Boost is added so the Nitro press has boost to use.
            My.GetComponent<CarBoost>().AddBoost(3);
            probe = new GameObject("Probe").AddComponent<ButtonProbe>();
        }), "wait 0.05", "press Jump", "press Nitro", "wait 0.05", Do(() =>
        {
            // Each list has a single true entry, so Down lasts one frame, and Jump reads as held
            // for only that frame although no release was sent.
            var once = new[] { false, false, false, true, false, false };
            Assert.Equal(once, probe.JumpDown);
            Assert.Equal(once, probe.JumpHeld);
            Assert.Equal(once, probe.NitroDown);
        }));
    }
}
