// The scenes and prefabs as Unity's scene and prefab files would hold them.
using System;
using System.Collections.Generic;
using CarSoccer;
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;

static class World
{
    /// <summary>
    /// Layer 8 is registered under the name "Ball" and given to the football prefab; 8 is the first
    /// layer Unity leaves for users.
    /// </summary>
    const int kBallLayer = 8;

    /// <summary>
    /// Scenes and prefabs are handed over as builder methods under their names; scene loads and
    /// PhotonNetwork's Resources.Load must use these same names, such as "Car", "football" and
    /// "Pickup".
    /// </summary>
    public static void Register()
    {
        Host.AddLayer(kBallLayer, "Ball");
        Host.AddScene("Menu", Menu);
        Host.AddScene("MainScene", MainScene);
        Host.AddScene("ErrorScene", ErrorScene);
        Host.AddPrefab("Car", Car);
        Host.AddPrefab("football", Football);
        Host.AddPrefab("Pickup", Pickup);
    }

    /// <summary>
    /// Makes a named object under parent, which may be a GameObject, a Component (its transform is
    /// used) or null; anything else, or a destroyed parent, leaves it at the root. pos is local to
    /// the parent, and active false creates the object hidden, as the closed panels are.
    /// </summary>
    static GameObject Go(string name, object parent = null, Vector3 pos = default(Vector3), bool active = true)
    {
        var go = new GameObject(name);
        var p = parent as GameObject ? ((GameObject)parent).transform : parent as Component ? ((Component)parent).transform : null;
        if (p) go.transform.SetParent(p);
        go.transform.localPosition = pos;
        go.SetActive(active);
        return go;
    }

    static Transform Canvas()
    {
        var go = Go("Canvas");
        go.AddComponent<Canvas>();
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(1920, 1080);
        return go.transform;
    }

    static Text Label(string name, object parent, string text = "")
    {
        var t = Go(name, parent).AddComponent<Text>();
        t.text = text;
        return t;
    }

    /// <summary>
    /// With click null the button gets no listener, so a tap does nothing unless another component
    /// on the object acts, as in the error scene and the touch pads. The lambda adapts the Action
    /// to the listener type of onClick.
    /// </summary>
    static Button Btn(string name, object parent, Action click)
    {
        var go = Go(name, parent);
        go.AddComponent<Image>();
        var b = go.AddComponent<Button>();
        if (click != null) b.onClick.AddListener(() => click());
        return b;
    }

    /// <summary>
    /// The scale is the whole visible size: Model(..., new Vector3(2, 1, 4)) for the car body is 2
    /// wide, 1 high and 4 long. Each model gets a material of its own.
    /// </summary>
    static Renderer Model(string name, object parent, Vector3 pos, Vector3 scale)
    {
        var go = Go(name, parent, pos);
        go.transform.localScale = scale;
        var r = go.AddComponent<Renderer>();
        r.sharedMaterial = new Material();
        return r;
    }

    // A button that closes one panel and opens another.
    static Action Swap(GameObject from, GameObject to)
    {
        // Swap(main, cars) and Swap(cars, main) make the pair of buttons that go to a panel and
        // back.
        return () =>
        {
            from.SetActive(false);
            to.SetActive(true);
        };
    }

    /// <summary>
    /// One clip named after the sound, in an array because the sound lists take arrays; Car takes
    /// the single element for its nitro sound.
    /// </summary>
    static AudioClip[] Clips(string name) { return new[] { new AudioClip { name = name } }; }

    /// <summary>
    /// x, y and z give the centre and sx, sy and sz the full size of an invisible box collider
    /// tagged "Stadium": Wall(pitch, -35, 10, 0, 10, 20, 130) fills x -40 to -30, y 0 to 20 and z
    /// -65 to 65.
    /// </summary>
    static void Wall(object parent, float x, float y, float z, float sx, float sy, float sz)
    {
        var go = Go("Wall", parent, new Vector3(x, y, z));
        go.tag = "Stadium";
        go.AddComponent<BoxCollider>().size = new Vector3(sx, sy, sz);
    }

    /// <summary>
    /// Besides the Reklamy, GameStarter and Social objects, the canvas shows only MainMenu at
    /// start; CarSelection and OptionsPanel start hidden, and each has one button in and one out.
    /// </summary>
    static void Menu()
    {
        Go("Reklamy").AddComponent<Reklamy>();
        var starter = Go("GameStarter").AddComponent<GameStarter>();
        var social = Go("Social").AddComponent<CarSoccer.Social>();
        var canvas = Canvas();
        var main = Go("MainMenu", canvas);
        // The copy n is needed because the lambda captures a variable, not a value: capturing i
        // would make all three buttons call StartSinglePlayer(4), the value i has after the loop.
        for (int i = 1; i <= 3; i++) { int n = i; Btn("Training" + n, main, () => starter.StartSinglePlayer(n)); }
        // A foreach variable is new in every iteration, so Online2, Online4 and Online6 call
        // StartMultiplayer with 2, 4 and 6 without a copy.
        foreach (int n in new[] { 2, 4, 6 }) Btn("Online" + n, main, () => starter.StartMultiplayer(n));

        var cars = Go("CarSelection", canvas, active: false);
        var ui = cars.AddComponent<CarSelectionUI>();
        var preview = Go("Preview", cars);
        preview.AddComponent<RotateObject>();
        // The preview object both rotates and carries the CarSkin that the selection UI drives,
        // with a 2 x 1 x 4 body like the car prefab's.
        ui.Preview = preview.AddComponent<CarSkin>();
        ui.Preview.TargetRenderer = Model("Body", preview, Vector3.zero, new Vector3(2, 1, 4));
        ui.CoinsText = Label("Coins", cars);
        ui.PriceText = Label("Price", cars);
        ui.AccelerationFillImage = Go("Acceleration", cars).AddComponent<Image>();
        ui.MaxSpeedFillImage = Go("MaxSpeed", cars).AddComponent<Image>();
        ui.BrakesFillImage = Go("Brakes", cars).AddComponent<Image>();
        Btn("Prev", cars, ui.Prev);
        Btn("Next", cars, ui.Next);
        // The text is made a child of its button, so Label gets the Button, a Component, as
        // parent.
        ui.PurchaseButtonText = Label("PurchaseText", Btn("Purchase", cars, ui.Purchase));
        ui.BackButtonText = Label("BackText", Btn("Back", cars, Swap(cars, main)));
        Btn("Cars", main, Swap(main, cars));

        var panel = Go("OptionsPanel", canvas, active: false);
        var options = panel.AddComponent<Options>();
        options.VolumeSlider = Go("Volume", panel).AddComponent<Slider>();
        options.QualityDropdown = Go("Quality", panel).AddComponent<Dropdown>();
        var nick = Go("Nick", panel);
        var field = nick.AddComponent<InputField>();
        var nickField = nick.AddComponent<NickNameField>();
        // Ending an edit is what saves the nick; Program's "type Nick <name>" raises exactly this
        // event.
        field.onEndEdit.AddListener(s => nickField.SaveNick());
        Btn("Close", panel, Swap(panel, main));
        Btn("Options", main, Swap(main, panel));

        Btn("Facebook", main, social.OpenFacebook);
        Btn("Youtube", main, social.OpenYoutube);
        Btn("GPlus", main, social.OpenGPlus);
        Btn("MoreGames", main, social.OpenMoreGames);
    }

    static void ErrorScene()
    {
        var canvas = Canvas();
        Label("Error", canvas, "CONNECTION ERROR");
        Btn("Menu", canvas, null).gameObject.AddComponent<LoadMenuButton>();
    }

    static void MainScene()
    {
        var gmGo = Go("GameManager");
        // View ids 1 and 2 are below 1000, which means owner 0 by PhotonNetwork's viewId / 1000
        // rule; NewViewId checks PhotonView.Find, so it does not hand these ids out again while
        // they exist.
        gmGo.AddComponent<PhotonView>().viewID = 1;
        var gm = gmGo.AddComponent<GameManager>();
        var pickups = Go("PickupManager");
        pickups.AddComponent<PhotonView>().viewID = 2;
        var spawns = new List<Transform>();
        // Four pickup spawns at the corners (±15, ±15) on the ground, as children of
        // PickupManager.
        foreach (var p in new[] { new Vector3(-15, 0, -15), new Vector3(15, 0, -15), new Vector3(-15, 0, 15), new Vector3(15, 0, 15) })
            spawns.Add(Go("PickupSpawn", pickups, p).transform);
        pickups.AddComponent<PickupManager>().SpawnPoints = spawns.ToArray();
        Go("PhotonConnector").AddComponent<PhotonConnector>();
        Go("UniversalInput").AddComponent<UniversalInput>();

        var selector = Go("StadiumSelector").AddComponent<StadiumSelector>();
        // Both stadium models cover the same 64 x 112 slab centred 0.5 below zero, so their top is
        // at y 0; Screen lists the active ones.
        selector.StadiumModels = new[] {
            Model("Stadium1", selector, new Vector3(0, -0.5f, 0), new Vector3(64, 1, 112)).gameObject,
            Model("Stadium2", selector, new Vector3(0, -0.5f, 0), new Vector3(64, 1, 112)).gameObject };

        // The pitch: 60 x 90 under a roof at 20, in walls 10 thick (a fast ball cannot pass their middle in one
        // step); each goal is a hollow 14 wide, 6 high and 8 deep in its end wall.
        var pitch = Go("Pitch");
        // Side walls centred at x ±35 and 10 thick have their inner faces at ±30, giving the width
        // of 60; the roof, centred at 25 and 10 thick, starts at y 20.
        Wall(pitch, -35, 10, 0, 10, 20, 130);
        Wall(pitch, 35, 10, 0, 10, 20, 130);
        Wall(pitch, 0, 25, 0, 80, 10, 130);
        foreach (int s in new[] { -1, 1 })
        {
            // The end wall parts at x ±23.5, 33 wide, fill x 7 to 40 on each side and leave the
            // goal mouth from -7 to 7; centred at z ±50 and 10 thick, their inner faces at ±45
            // give the length of 90.
            Wall(pitch, -23.5f, 10, 50 * s, 33, 20, 10);
            Wall(pitch, 23.5f, 10, 50 * s, 33, 20, 10);
            // Above the mouth, a centre of 13 and a height of 14 fill y 6 to 20, so the opening is
            // 6 high.
            Wall(pitch, 0, 13, 50 * s, 14, 14, 10);
            // The back of the goal, centred at ±58 and 10 thick, faces the pitch at ±53, 8 behind
            // the goal line at ±45.
            Wall(pitch, 0, 3, 58 * s, 14, 6, 10);
            var goal = Go(s < 0 ? "BlueGoal" : "OrangeGoal", null, new Vector3(0, 3, 50 * s));
            var box = goal.AddComponent<BoxCollider>();
            // The trigger, centred at ±50 and 6 deep, reaches from ±47 to ±53, so it starts 2
            // behind the goal line and ends at the back wall.
            box.size = new Vector3(14, 6, 6);
            box.isTrigger = true;
            // BlueGoal lies at -z, the same half as the Blue spawn points, and gets Team.Blue.
            goal.AddComponent<GoalTrigger>().Team = s < 0 ? Team.Blue : Team.Orange;
        }

        // Ids 0-5, Blue (even) on the -z half, each facing the ball at the centre spot.
        for (int i = 0; i < 6; i++)
        {
            // The table and the 0.8 give 0 at (0, -30), 1 at (0, 30), 2 at (-12, -24), 3 at (12,
            // 24), 4 at (12, -24) and 5 at (-12, 24); y 0.05 is just above the ground.
            float x = new[] { 0, 0, -12, 12, 12, -12 }[i], z = i % 2 == 0 ? -30 : 30;
            if (i > 1) z *= 0.8f;
            var sp = Go("SpawnPoint" + i, null, new Vector3(x, 0.05f, z));
            // A yaw of atan2(-x, -z) turns the forward axis (sin yaw, 0, cos yaw) towards the
            // origin: point 0 gets 0 degrees and point 1 gets 180, while point 2 at (-12, -24)
            // gets atan2(12, 24) ≈ 26.6 degrees, whose forward (0.447, 0, 0.894) points at the
            // centre.
            sp.transform.rotation = Quaternion.Euler(0, (float)(Math.Atan2(-x, -z) * 180 / Math.PI), 0);
            var point = sp.AddComponent<SpawnPoint>();
            point.Id = i;
            point.Team = i % 2 == 0 ? Team.Blue : Team.Orange;
        }

        // The camera starts high behind the blue end; the "MainCamera" tag is what Camera.main
        // looks up.
        var cam = Go("Main Camera", null, new Vector3(0, 15, -60));
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.AddComponent<CinemachineBrain>();
        Go("FreeLook").AddComponent<CinemachineFreeLook>();
        Go("TargetGroup").AddComponent<CinemachineTargetGroup>();

        var canvas = Canvas();
        var touch = Go("TouchControls", canvas).AddComponent<TouchControls>();
        // Each pad is a Button with no click listener plus a TouchControlsButton, so it answers
        // Program's press and release, not tap.
        Func<string, TouchControlsButton> pad = n => Btn(n, touch, null).gameObject.AddComponent<TouchControlsButton>();
        touch.LeftButton = pad("Left");
        touch.RightButton = pad("Right");
        touch.GasButton = pad("Gas");
        touch.BrakeButton = pad("Brake");
        touch.JumpButton = pad("Jump");
        touch.CameraButton = pad("Camera");
        touch.NitroButton = pad("Nitro");

        var pre = Go("PreGame", canvas).AddComponent<PreGameUI>();
        pre.ConnectingGO = Label("Connecting", pre, "CONNECTING...").gameObject;
        pre.PlayerListGO = Go("PlayerList", pre);
        pre.LineTemplate = Go("PlayerLine", pre.PlayerListGO).AddComponent<PlayerListLineUI>();
        pre.LineTemplate.PlayerNameText = Label("Player", pre.LineTemplate);
        pre.WaitingForPlayersText = Label("Waiting", pre.PlayerListGO, "WAITING FOR PLAYERS...").gameObject;
        pre.StartingText = Label("Starting", pre).gameObject;
        // Cancel here, Menu on the end screen and Quit in the pause menu all call
        // gm.LoadMenuScene.
        pre.CancelButton = Btn("Cancel", pre, gm.LoadMenuScene).gameObject;
        pre.TouchControls = touch.gameObject;

        var score = Go("Score", canvas).AddComponent<ScoreUI>();
        score.BlueScoreText = Label("BlueScore", score, "0");
        score.OrangeScoreText = Label("OrangeScore", score, "0");
        score.ScoreMessageText = Label("ScoreMessage", score);
        var message = Go("Message", canvas).AddComponent<MessageUI>();
        message.Text = Label("MessageText", message);
        var time = Go("Time", canvas);
        time.AddComponent<TimeUI>();
        Label("Clock", time);
        var countDown = Go("CountDown", canvas).AddComponent<CountDownUI>();
        countDown.Text = Label("CountDownText", countDown);
        var nitro = Go("NitroBar", canvas).AddComponent<NitroUI>();
        nitro.NitroFill = Go("NitroFill", nitro).AddComponent<Image>();
        // The nitro bar shares the Nitro pad's object with the touch controls.
        nitro.NitroButton = touch.NitroButton.gameObject;

        var end = Go("EndOfGame", canvas).AddComponent<EndOfGameManager>();
        end.EndScreen = Go("EndScreen", end);
        end.MatchFinishedText = Label("MatchFinished", end.EndScreen, "MATCH FINISHED");
        end.ResultText = Label("Result", end.EndScreen);
        end.EarnedCoinsText = Label("EarnedCoins", end.EndScreen);
        // The stats line template sits under Stats in the end screen and carries Name, Goals and
        // Score labels.
        end.StatsLineTemplate = Go("StatLine", Go("Stats", end.EndScreen));
        end.StatsLineTemplate.AddComponent<Image>();
        foreach (var n in new[] { "Name", "Goals", "Score" }) Label(n, end.StatsLineTemplate);
        Btn("Menu", end.EndScreen, gm.LoadMenuScene);

        var pause = Go("PauseMenu", canvas, active: false);
        pause.AddComponent<PauseMenu>();
        // The pause menu starts hidden; Pause shows it and Resume hides it again, and neither does
        // anything else.
        Btn("Resume", pause, () => pause.SetActive(false));
        Btn("Quit", pause, gm.LoadMenuScene);
        Btn("Pause", canvas, () => pause.SetActive(true));

        var label = Go("NameLabel", canvas);
        label.AddComponent<RectTransform>();
        label.AddComponent<Image>();
        label.AddComponent<PlayerNameUI>().Offset = new Vector3(0, 2.5f, 0);
        Label("Nick", label);
        var clone = Go("NameLabels", canvas).AddComponent<CloneObject>();
        clone.Object = label;
        clone.Times = 5;
    }

    static GameObject Car()
    {
        var car = Go("Car");
        car.tag = "Player";
        var body = car.AddComponent<Rigidbody>();
        body.mass = 1000;
        body.drag = 0.3f;
        body.angularDrag = 3;
        // CarController applies gravity itself, bent towards the car's down axis at speed.
        body.useGravity = false;
        var view = car.AddComponent<PhotonView>();
        var controller = car.AddComponent<CarController>();
        controller.JumpVelocity = 9;
        controller.NoGasJumpVelocity = 8;
        controller.FlipVelocity = 4;
        controller.GoalJumpVelocityChange = 6;
        controller.ForceDirection = new Vector3(0, 1, 1);
        car.AddComponent<SCC_Inputs>();
        var drivetrain = car.AddComponent<SCC_Drivetrain>();
        drivetrain.engineTorque = 15000;
        drivetrain.brakeTorque = 20000;
        drivetrain.maximumSpeed = 25;
        car.AddComponent<SCC_Audio>();
        var boost = car.AddComponent<CarBoost>();
        boost.Force = 20;
        boost.NitroSound = Clips("nitro")[0];
        var sync = car.AddComponent<CarSync>();
        var rigidbodySync = car.AddComponent<RigidbodySync>();
        car.AddComponent<CarCamera>().enabled = false;
        var skin = car.AddComponent<CarSkin>();
        car.AddComponent<AIDriver>().enabled = false;
        car.AddComponent<CarAudio>().CarImpactSounds = Clips("impact");
        car.AddComponent<AudioSource>();
        var capsule = car.AddComponent<CapsuleCollider>();
        capsule.center = new Vector3(0, 1, 0);
        capsule.radius = 1;
        // Order matters: the sender packs one entry per observed component and
        // PhotonNetwork.Receive gives entry i to ObservedComponents[i], so every client must build
        // the prefab with RigidbodySync first and CarSync second.
        view.ObservedComponents = new List<Component> { rigidbodySync, sync };

        skin.TargetRenderer = Model("Body", car, new Vector3(0, 0.9f, 0), new Vector3(2, 1, 4));
        var wheels = new List<SCC_Drivetrain.SCC_Wheels>();
        // The wheels sit 0.9 to each side and 1.3 forward or back, with radius 0.4 at 0.4 up so
        // they reach y 0; the two with z > 0 are the front ones and steer.
        foreach (var (name, x, z) in new[] { ("FL", -0.9f, 1.3f), ("FR", 0.9f, 1.3f), ("RL", -0.9f, -1.3f), ("RR", 0.9f, -1.3f) })
        {
            var go = Go("Wheel" + name, car, new Vector3(x, 0.4f, z));
            var collider = go.AddComponent<WheelCollider>();
            collider.radius = 0.4f;
            var wheel = go.AddComponent<SCC_Wheel>();
            wheel.wheelCollider = collider;
            wheel.wheelModel = Go("Model", go).transform;
            wheels.Add(new SCC_Drivetrain.SCC_Wheels { wheelCollider = wheel, isSteering = z > 0 });
        }
        drivetrain.wheels = wheels.ToArray();
        // The Nitro particle object sits at the back, z -2; Screen's " nitro" comes from this
        // child.
        Go("Nitro", car, new Vector3(0, 0.6f, -2)).AddComponent<ParticleSystem>();
        Go("CamTarget", car, new Vector3(0, 6, -14));
        return car;
    }

    static GameObject Football()
    {
        var ball = Go("football");
        ball.tag = "Ball";
        ball.layer = kBallLayer;
        // A radius of 1.2 matches the model's scale of 2.4, the ball's diameter.
        ball.AddComponent<SphereCollider>().radius = 1.2f;
        var body = ball.AddComponent<Rigidbody>();
        body.drag = 0.3f;
        body.angularDrag = 0.5f;
        var view = ball.AddComponent<PhotonView>();
        // Takeover lets a client claim the ball without the owner agreeing; a claim arrives as an
        // Own message, which sets ownerId in PhotonNetwork.Receive.
        view.ownershipTransfer = OwnershipOption.Takeover;
        ball.AddComponent<BallTakeover>();
        // Only RigidbodySync is observed, so the ball's serialized data has a single entry.
        view.ObservedComponents = new List<Component> { ball.AddComponent<RigidbodySync>() };
        ball.AddComponent<ApplyForceOnContact>().Multiplier = 1;
        ball.AddComponent<BallAudio>().ImpactSounds = Clips("ball");
        ball.AddComponent<AudioSource>();
        Model("Model", ball, Vector3.zero, new Vector3(2.4f, 2.4f, 2.4f));
        return ball;
    }

    static GameObject Pickup()
    {
        var pickup = Go("Pickup");
        pickup.AddComponent<PhotonView>();
        pickup.AddComponent<BoostPickup>();
        var box = pickup.AddComponent<BoxCollider>();
        box.isTrigger = true;
        // A centre 0.5 up and a height of 1 put the trigger between y 0 and 1, 2 x 2 across;
        // Screen lists the pickup only while its Renderer is enabled.
        box.center = new Vector3(0, 0.5f, 0);
        box.size = new Vector3(2, 1, 2);
        pickup.AddComponent<Renderer>().sharedMaterial = new Material();
        return pickup;
    }
}
