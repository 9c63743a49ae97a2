// Stand-in for the Photon cloud: lobby, rooms, properties and relaying for the PUN client stand-in.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

class Client
{
    public int Id, Actor;
    public string Nick;
    public Stream S;
    public Room Room;
    public Dictionary<object, byte[]> Props;
}

class Room
{
    public string Name;
    public int Max, Next = 1;
    public bool Open = true;
    public Dictionary<object, byte[]> Props = new Dictionary<object, byte[]>();
    public List<Client> Players = new List<Client>();
    public List<(int view, byte[] frame)> Cache = new List<(int, byte[])>();
}

static class Program
{
    static readonly object s_Lock = new object();
    static readonly List<Room> s_Rooms = new List<Room>();
    static readonly Stopwatch s_Clock = Stopwatch.StartNew();
    static int s_Count, s_Ids, s_RoomNumber, s_MaxClients = int.MaxValue;

    static void Main(string[] args)
    {
        int port = 5055;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            if (args[i] == "--max-clients") s_MaxClients = int.Parse(args[i + 1]);
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"listening on 127.0.0.1:{port}");
        while (true)
        {
            var t = listener.AcceptTcpClient();
            new Thread(() => Serve(t)).Start();
        }
    }

    static void Serve(TcpClient t)
    {
        t.NoDelay = true;
        var c = new Client { S = t.GetStream() };
        bool full;
        lock (s_Lock)
        {
            c.Id = ++s_Ids;
            full = s_Count >= s_MaxClients;
            if (!full) s_Count++;
            Console.WriteLine($"connection #{c.Id} {(full ? "refused: max clients reached" : "accepted")}");
        }
        Send(c, Wire.Frame(full ? Wire.Full : Wire.Welcome, s_Clock.Elapsed.TotalSeconds));
        if (full)
        {
            t.Close();
            return;
        }
        try
        {
            var r = new BinaryReader(c.S);
            while (true)
            {
                var body = r.ReadBytes(r.ReadInt32());
                lock (s_Lock) Handle(c, body);
            }
        }
        catch (Exception e) { if (!(e is IOException)) Console.Error.WriteLine(e); }
        lock (s_Lock)
        {
            s_Count--;
            var room = c.Room;
            Console.WriteLine(room == null ? $"leave #{c.Id}" : $"leave #{c.Id} room {room.Name} actor {c.Actor}");
            if (room != null)
            {
                room.Players.Remove(c);
                room.Cache.RemoveAll(e => e.view / 1000 == c.Actor);
                foreach (var p in room.Players) Send(p, Wire.Frame(Wire.PlayerLeft, c.Actor));
                if (room.Players.Count == 0) s_Rooms.Remove(room);
            }
        }
        t.Close();
    }

    static void Send(Client c, byte[] frame)
    {
        try { c.S.Write(frame); } catch (Exception) { }
    }

    static void Handle(Client c, byte[] body)
    {
        var r = Wire.Reader(body);
        var op = (byte)Wire.Read(r);
        var room = c.Room;
        if (op == Wire.Random || op == Wire.Create)
        {
            int max = (byte)Wire.Read(r);
            // Created rooms are named room1, room2 and so on, from one counter shared by the whole
            // server. The Photon server gives a room created without a name a GUID as its name.
            if (room == null)
                room = op == Wire.Create ? new Room { Name = "room" + ++s_RoomNumber, Max = max }
                    : s_Rooms.FirstOrDefault(x => x.Open && x.Max == max && x.Players.Count < max);
            else
                room = null;
            if (room == null)
            {
                Send(c, Wire.Frame(op == Wire.Create ? Wire.CreateFailed : Wire.RandomFailed));
                return;
            }
            if (op == Wire.Create) s_Rooms.Add(room);
            c.Nick = (string)Wire.Read(r);
            c.Props = Table(r, body);
            c.Room = room;
            c.Actor = room.Next++;
            Console.WriteLine($"{(op == Wire.Create ? "create" : "join")} room {room.Name} (max {max}) #{c.Id} actor {c.Actor} '{c.Nick}'");
            var joined = new List<object> { Wire.Joined, room.Name, max, c.Actor, Tab(room.Props), room.Players.Count };
            foreach (var p in room.Players)
            {
                joined.AddRange(new object[] { p.Actor, p.Nick, Tab(p.Props) });
                Send(p, Wire.Frame(Wire.PlayerJoined, c.Actor, c.Nick, Tab(c.Props)));
            }
            Send(c, Wire.Frame(joined.ToArray()));
            foreach (var e in room.Cache) Send(c, e.frame);
            room.Players.Add(c);
            return;
        }
        if (room == null)
            return;
        var frame = Wire.Frame(body);
        // Opening or closing is only stored here, where it limits random matching, and no client
        // is told. Photon sends it to the room as a room property change.
        if (op == Wire.Open)
            room.Open = (bool)Wire.Read(r);
        else if (op == Wire.RoomProps)
        {
            var set = Table(r, body);
            var expected = Table(r, body);
            byte[] b;
            // A failed expected-value check changes nothing and sends no reply. The Photon server
            // answers the caller with an error.
            if (expected != null && expected.Any(e => !room.Props.TryGetValue(e.Key, out b) || !b.SequenceEqual(e.Value)))
                return;
            foreach (var e in set) room.Props[e.Key] = e.Value;
            foreach (var p in room.Players) Send(p, frame);
        }
        else if (op == Wire.PlayerProps)
        {
            int actor = (int)Wire.Read(r);
            var p = room.Players.Find(x => x.Actor == actor);
            if (p != null)
                foreach (var e in Table(r, body)) p.Props[e.Key] = e.Value;
            foreach (var o in room.Players) if (o != c) Send(o, frame);
        }
        else
        {
            int view = (int)Wire.Read(r);
            if (op == Wire.Inst || op == Wire.Own) room.Cache.Add((view, frame));
            if (op == Wire.Destroy) room.Cache.RemoveAll(e => e.view == view);
            foreach (var p in room.Players)
                if (p != c || op == Wire.Own || op == Wire.RpcAll) Send(p, frame);
        }
    }

    // A property table as the client's bytes per key; null when the client sent null.
    static Dictionary<object, byte[]> Table(BinaryReader r, byte[] body)
    {
        if (r.ReadByte() == 0)
            return null;
        var d = new Dictionary<object, byte[]>();
        for (int n = r.ReadInt32(); n > 0; n--)
        {
            var key = Wire.Read(r);
            int a = (int)r.BaseStream.Position;
            Wire.Read(r);
            d[key] = body[a..(int)r.BaseStream.Position];
        }
        return d;
    }

    static byte[] Tab(Dictionary<object, byte[]> d)
    {
        var m = new MemoryStream();
        var w = new BinaryWriter(m);
        w.Write((byte)10);
        w.Write(d.Count);
        foreach (var e in d)
        {
            Wire.Write(w, e.Key);
            w.Write(e.Value);
        }
        return m.ToArray();
    }
}
