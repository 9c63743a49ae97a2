// Stand-in for Photon's typed wire values and ExitGames Hashtable (also compiled into stubs/PhotonServer).
using System;
using System.Collections.Generic;
using System.IO;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get
            {
                object value;
                TryGetValue(key, out value);
                return value;
            }
            set { base[key] = value; }
        }
    }
}

// A frame is an int length and a run of values; its first value is one of these operation codes.
static partial class Wire
{
    public const byte Welcome = 1, Full = 2, Random = 3, Create = 4, Joined = 5, RandomFailed = 6, CreateFailed = 7,
        PlayerJoined = 8, PlayerLeft = 9, RoomProps = 10, PlayerProps = 11, Open = 12,
        Inst = 13, Own = 14, Destroy = 15, Rpc = 16, RpcAll = 17, Ser = 18;

    // Vector3 and Quaternion (tags 7 and 8) go as float triples and quads; the client supplies the conversion.
    static partial void Floats(object o, ref float[] f);
    static partial void Vector(ref object o);

    public static void Write(BinaryWriter w, object o)
    {
        if (o is Enum) o = Convert.ChangeType(o, Enum.GetUnderlyingType(o.GetType()));
        // Only null, bool, byte, int, double, string, object[], this Hashtable and float triples
        // or quads have tags. Photon's own protocol also carries short, long, float and typed
        // arrays, and here those reach the default case.
        switch (o)
        {
            case null:
                w.Write((byte)0);
                break;
            case bool b:
                w.Write((byte)1);
                w.Write(b);
                break;
            case byte b:
                w.Write((byte)2);
                w.Write(b);
                break;
            case int i:
                w.Write((byte)3);
                w.Write(i);
                break;
            case double d:
                w.Write((byte)5);
                w.Write(d);
                break;
            case string s:
                w.Write((byte)6);
                w.Write(s);
                break;
            case object[] a:
                w.Write((byte)9);
                w.Write(a.Length);
                foreach (var x in a) Write(w, x);
                break;
            case Hashtable h:
                w.Write((byte)10);
                w.Write(h.Count);
                foreach (var e in h)
                {
                    Write(w, e.Key);
                    Write(w, e.Value);
                }
                break;
            default:
                float[] v = null;
                Floats(o, ref v);
                w.Write((byte)(v.Length + 4));
                foreach (var x in v) w.Write(x);
                break;
        }
    }

    public static object Read(BinaryReader r)
    {
        byte t = r.ReadByte();
        switch (t)
        {
            case 0: return null;
            case 1: return r.ReadBoolean();
            case 2: return r.ReadByte();
            case 3: return r.ReadInt32();
            case 5: return r.ReadDouble();
            case 6: return r.ReadString();
            case 9:
                var a = new object[r.ReadInt32()];
                for (int i = 0; i < a.Length; i++) a[i] = Read(r);
                return a;
            case 10:
                var h = new Hashtable();
                for (int n = r.ReadInt32(); n > 0; n--) h[Read(r)] = Read(r);
                return h;
        }
        var f = new float[t - 4];
        for (int i = 0; i < f.Length; i++) f[i] = r.ReadSingle();
        object o = f;
        Vector(ref o);
        return o;
    }

    // A byte[] among the values is copied as it is (bytes already encoded).
    public static byte[] Frame(params object[] values)
    {
        var m = new MemoryStream();
        var w = new BinaryWriter(m);
        w.Write(0);
        foreach (var x in values)
        {
            if (x is byte[] b)
                w.Write(b);
            else
                Write(w, x);
        }
        w.Seek(0, SeekOrigin.Begin);
        w.Write((int)m.Length - 4);
        return m.ToArray();
    }

    public static BinaryReader Reader(byte[] body, int from = 0)
    {
        return new BinaryReader(new MemoryStream(body, from, body.Length - from));
    }
}
