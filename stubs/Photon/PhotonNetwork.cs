// Stand-in for PUN classic's PhotonNetwork: offline room, TCP client of stubs/PhotonServer, callbacks by name.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

public static class PhotonNetwork
{
    class Conn
    {
        public TcpClient Tcp = new TcpClient();
        public ConcurrentQueue<byte[]> Queue = new ConcurrentQueue<byte[]>();
        public bool Up;
        public double Offset;
    }

    // The hidden per-frame worker: dispatches what the server sent and sends observed views' state.
    class Handler : MonoBehaviour
    {
        float m_LastSend;

        void Update()
        {
            var c = s_Connection;
            byte[] body;
            while (c != null && c == s_Connection && c.Queue.TryDequeue(out body))
                Receive(body);
            if (room == null || s_Connection == null || Time.realtimeSinceStartup - m_LastSend < 1f / sendRateOnSerialize)
                return;
            m_LastSend = Time.realtimeSinceStartup;
            foreach (var v in PhotonView.s_Views.Values.ToArray())
            {
                if (v == null || !v.isMine || v.ObservedComponents.Count == 0)
                    continue;
                var info = new PhotonMessageInfo { timestamp = time };
                var data = v.ObservedComponents.Select(o =>
                {
                    var s = new PhotonStream(true, new List<object>());
                    PhotonNetwork.Invoke(o, "OnPhotonSerializeView", false, s, info);
                    return (object)s.m_Data.ToArray();
                }).ToArray();
                if (data.Any(d => ((object[])d).Length > 0))
                    Send(Wire.Ser, v.viewID, info.timestamp, data);
            }
        }
    }

    static readonly Stopwatch s_Clock = Stopwatch.StartNew();
    static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
    static Conn s_Connection;
    static Handler s_Handler;
    static bool s_Offline;
    static int s_LastViewNumber;

    public static int sendRate = 20, sendRateOnSerialize = 10;
    public static PhotonPlayer player { get; } = new PhotonPlayer(true, -1, "");
    public static Room room { get; private set; }

    public static bool offlineMode
    {
        get { return s_Offline; }
        set
        {
            if (value == s_Offline)
                return;
            s_Offline = value;
            Drop();
        }
    }

    public static bool connected { get { return s_Offline || s_Connection != null && s_Connection.Up; } }
    public static bool insideLobby { get { return !s_Offline && connected && room == null; } }
    public static bool inRoom { get { return room != null; } }
    public static PhotonPlayer[] playerList { get { return room == null ? new PhotonPlayer[0] : room.m_Players.ToArray(); } }
    public static bool isMasterClient { get { return s_Offline || room != null && room.m_Players[0] == player; } }

    public static double time
    {
        get { return s_Offline ? Time.time : s_Clock.Elapsed.TotalSeconds + (s_Connection == null ? 0 : s_Connection.Offset); }
    }

    /// <summary>
    /// gameVersion is ignored here; PUN classic uses it so that only clients of the same version
    /// meet.
    /// </summary>
    public static void ConnectUsingSettings(string gameVersion)
    {
        if (s_Offline || s_Connection != null)
            return;
        if (!s_Handler)
        {
            var go = new GameObject("PhotonMono");
            Object.DontDestroyOnLoad(go);
            s_Handler = go.AddComponent<Handler>();
        }
        var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "PhotonServerSettings.json"))).RootElement;
        string address = settings.GetProperty("address").GetString();
        int port = settings.GetProperty("port").GetInt32();
        var c = s_Connection = new Conn();
        new Thread(() =>
        {
            try
            {
                c.Tcp.Connect(address, port);
                c.Tcp.NoDelay = true;
            }
            catch (Exception)
            {
                c.Queue.Enqueue(null);
                return;
            }
            try
            {
                var r = new BinaryReader(c.Tcp.GetStream());
                while (true)
                {
                    var body = r.ReadBytes(r.ReadInt32());
                    if (body[1] == Wire.Welcome)
                        c.Offset = (double)Wire.Read(Wire.Reader(body, 2)) - s_Clock.Elapsed.TotalSeconds;
                    c.Queue.Enqueue(body);
                }
            }
            catch (Exception) { c.Queue.Enqueue(null); }
        }) { IsBackground = true }.Start();
    }

    public static void Disconnect()
    {
        if (s_Offline)
        {
            offlineMode = false;
            return;
        }
        bool wasUp = connected;
        Drop();
        if (wasUp)
            Call("OnDisconnectedFromPhoton");
    }

    static void Drop()
    {
        s_Connection?.Tcp.Close();
        s_Connection = null;
        room = null;
        player.ID = -1;
    }

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
    {
        // The expected room properties are ignored here, unlike PUN, which joins only a room whose
        // properties match them.
        return Join(Wire.Random, expectedMaxPlayers);
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        // roomName and typedLobby are ignored here, unlike PUN, which gives the room that name and
        // lists it in that lobby.
        return Join(Wire.Create, roomOptions.MaxPlayers);
    }

    static bool Join(byte op, byte maxPlayers)
    {
        if (s_Offline)
        {
            player.ID = 1;
            room = new Room("offline room", maxPlayers);
            room.m_Players.Add(player);
            return true;
        }
        Send(op, maxPlayers, player.NickName, player.CustomProperties);
        return true;
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        // group is ignored here; in PUN it chooses the interest group that the object's updates go
        // to.
        return Spawn(prefabName, position, rotation, NewViewId(player.ID), true);
    }

    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        // data is dropped here; PUN hands it to the new view as its instantiation data.
        return isMasterClient ? Spawn(prefabName, position, rotation, NewViewId(0), true) : null;
    }

    static int NewViewId(int owner)
    {
        int id;
        do
        {
            s_LastViewNumber = s_LastViewNumber % 999 + 1;
            id = owner * 1000 + s_LastViewNumber;
        } while (PhotonView.Find(id) != null);
        return id;
    }

    static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, int viewId, bool send)
    {
        var go = (GameObject)Object.Instantiate((Object)Resources.Load<GameObject>(prefabName), position, rotation);
        var view = go.GetComponent<PhotonView>();
        view.viewID = viewId;
        view.ownerId = viewId / 1000;
        if (send)
            Send(Wire.Inst, viewId, prefabName, position, rotation);
        return go;
    }

    public static void Destroy(GameObject targetGo)
    {
        // There is no ownership check here: PUN lets only the owner or the master client destroy a
        // networked object, and logs an error otherwise.
        Send(Wire.Destroy, targetGo.GetComponent<PhotonView>().viewID);
        Object.Destroy(targetGo);
    }

    internal static void Send(params object[] values)
    {
        if (s_Connection == null || !s_Connection.Up)
            return;
        try { s_Connection.Tcp.GetStream().Write(Wire.Frame(values)); } catch (Exception) { }
    }

    static void Receive(byte[] body)
    {
        if (body == null)
        {
            bool wasUp = s_Connection.Up;
            Drop();
            if (wasUp)
            {
                Call("OnConnectionFail", DisconnectCause.Exception);
                Call("OnDisconnectedFromPhoton");
            }
            else
                Call("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
            return;
        }
        var r = Wire.Reader(body);
        byte op = (byte)Wire.Read(r);
        if (op == Wire.Welcome)
            s_Connection.Up = true;
        else if (op == Wire.Full)
        {
            Drop();
            Call("OnPhotonMaxCccuReached");
        }
        else if (op == Wire.RandomFailed)
            Call("OnPhotonRandomJoinFailed", (object)new object[] { (short)32760, "No match found" });
        else if (op == Wire.CreateFailed)
            Call("OnPhotonCreateRoomFailed", (object)new object[] { (short)-3, "Room not created" });
        else if (op == Wire.Joined)
        {
            var joined = new Room((string)Wire.Read(r), (int)Wire.Read(r));
            player.ID = (int)Wire.Read(r);
            Merge(joined.CustomProperties, (Hashtable)Wire.Read(r));
            joined.m_Players.Add(player);
            for (int n = (int)Wire.Read(r); n > 0; n--)
                joined.m_Players.Add(ReadPlayer(r));
            joined.m_Players.Sort((a, b) => a.ID - b.ID);
            room = joined;
        }
        else if (op == Wire.PlayerJoined)
        {
            var p = ReadPlayer(r);
            room.m_Players.Add(p);
            room.m_Players.Sort((a, b) => a.ID - b.ID);
            Call("OnPhotonPlayerConnected", p);
        }
        else if (op == Wire.PlayerLeft)
        {
            var p = PhotonPlayer.Find((int)Wire.Read(r));
            room.m_Players.Remove(p);
            foreach (var v in PhotonView.s_Views.Values.ToArray())
                if (v != null && v.viewID / 1000 == p.ID)
                    Object.Destroy(v.gameObject);
            Call("OnPhotonPlayerDisconnected", p);
        }
        else if (op == Wire.RoomProps)
        {
            var props = (Hashtable)Wire.Read(r);
            Merge(room.CustomProperties, props);
            Call("OnPhotonCustomRoomPropertiesChanged", props);
        }
        else if (op == Wire.PlayerProps)
        {
            var p = PhotonPlayer.Find((int)Wire.Read(r));
            var props = (Hashtable)Wire.Read(r);
            if (p != null)
                Merge(p.CustomProperties, props);
        }
        else
        {
            int id = (int)Wire.Read(r);
            var view = PhotonView.Find(id);
            if (op == Wire.Inst)
            {
                if (view == null)
                    Spawn((string)Wire.Read(r), (Vector3)Wire.Read(r), (Quaternion)Wire.Read(r), id, false);
            }
            else if (view == null)
                return;
            else if (op == Wire.Own)
                view.ownerId = (int)Wire.Read(r);
            else if (op == Wire.Destroy)
                Object.Destroy(view.gameObject);
            else if (op == Wire.Ser)
            {
                var info = new PhotonMessageInfo { timestamp = (double)Wire.Read(r) };
                var data = (object[])Wire.Read(r);
                for (int i = 0; i < data.Length && !view.isMine; i++)
                    if (((object[])data[i]).Length > 0)
                        Invoke(view.ObservedComponents[i], "OnPhotonSerializeView", false,
                            new PhotonStream(false, ((object[])data[i]).ToList()), info);
            }
            else
                view.Run((string)Wire.Read(r), (object[])Wire.Read(r));
        }
    }

    static PhotonPlayer ReadPlayer(BinaryReader r)
    {
        var p = new PhotonPlayer(false, (int)Wire.Read(r), (string)Wire.Read(r));
        Merge(p.CustomProperties, (Hashtable)Wire.Read(r));
        return p;
    }

    internal static void Merge(Hashtable into, Hashtable props)
    {
        foreach (var e in props)
            into[e.Key] = e.Value;
    }

    // Sends a PUN callback by name to every behaviour of the active objects.
    internal static void Call(string name, params object[] args)
    {
        foreach (var b in Object.FindObjectsOfType<MonoBehaviour>())
            if (b)
                Invoke(b, name, false, args);
    }

    // Calls the named method (any access, with or without its parameters); an RPC needs [PunRPC].
    internal static void Invoke(object target, string name, bool rpc, params object[] args)
    {
        var key = (target.GetType(), name);
        MethodInfo m;
        if (!s_Methods.TryGetValue(key, out m))
            s_Methods[key] = m = target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (m == null || rpc && !m.IsDefined(typeof(PunRPC), true))
            return;
        try { m.Invoke(target, m.GetParameters().Length == 0 ? null : args); }
        catch (TargetInvocationException e) { Debug.LogError(e.InnerException.ToString()); }
    }
}

static partial class Wire
{
    static partial void Floats(object o, ref float[] f)
    {
        if (o is Vector3 v)
            f = new[] { v.x, v.y, v.z };
        else
        {
            var q = (Quaternion)o;
            f = new[] { q.x, q.y, q.z, q.w };
        }
    }

    static partial void Vector(ref object o)
    {
        var f = (float[])o;
        o = f.Length == 3 ? (object)new Vector3(f[0], f[1], f[2]) : new Quaternion(f[0], f[1], f[2], f[3]);
    }
}
