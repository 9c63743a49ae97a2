// Stand-in for PUN classic's players, rooms, streams and small types.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class PhotonPlayer
{
    public int ID { get; internal set; }
    public string NickName { get; set; }
    public Hashtable CustomProperties { get; } = new Hashtable();
    public bool IsLocal { get; }

    internal PhotonPlayer(bool isLocal, int id, string nickName)
    {
        IsLocal = isLocal;
        ID = id;
        NickName = nickName;
    }

    // Merged at once here and sent to the others.
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        PhotonNetwork.Merge(CustomProperties, propertiesToSet);
        PhotonNetwork.Send(Wire.PlayerProps, ID, propertiesToSet);
    }

    public static PhotonPlayer Find(int ID)
    {
        return PhotonNetwork.room == null ? null : PhotonNetwork.room.m_Players.Find(p => p.ID == ID);
    }

    public override string ToString()
    {
        return "#" + ID + " '" + NickName + "'";
    }
}

public class Room
{
    internal readonly List<PhotonPlayer> m_Players = new List<PhotonPlayer>();

    public string Name { get; }
    public int MaxPlayers { get; }
    public Hashtable CustomProperties { get; } = new Hashtable();

    internal Room(string name, int maxPlayers)
    {
        Name = name;
        MaxPlayers = maxPlayers;
    }

    public bool IsOpen
    {
        set { PhotonNetwork.Send(Wire.Open, value); }
    }

    // Offline the set applies at once. Online the server applies it only where the room still holds the
    // expected values and sends it to every client, which then calls OnPhotonCustomRoomPropertiesChanged.
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null)
    {
        if (PhotonNetwork.offlineMode || expectedValues == null)
            PhotonNetwork.Merge(CustomProperties, propertiesToSet);
        if (PhotonNetwork.offlineMode)
            PhotonNetwork.Call("OnPhotonCustomRoomPropertiesChanged", propertiesToSet);
        PhotonNetwork.Send(Wire.RoomProps, propertiesToSet, expectedValues);
    }
}

public class RoomOptions
{
    public byte MaxPlayers;
}

public class TypedLobby
{
}

public class PhotonStream
{
    internal readonly List<object> m_Data;
    int m_Read;

    internal PhotonStream(bool write, List<object> values)
    {
        isWriting = write;
        m_Data = values;
    }

    public bool isWriting { get; }
    public bool isReading { get { return !isWriting; } }

    public void SendNext(object obj)
    {
        // Values are added even when the stream was made for reading. PUN's SendNext logs an error
        // and drops the value in that case.
        m_Data.Add(obj);
    }

    public object ReceiveNext()
    {
        // A writing stream can be read here too. PUN's ReceiveNext logs an error and returns null
        // in that case.
        return m_Data[m_Read++];
    }
}

public struct PhotonMessageInfo
{
    public double timestamp;
}

public enum PhotonTargets { All, AllViaServer }

public enum OwnershipOption { Fixed, Takeover }

public enum DisconnectCause { ExceptionOnConnect, Exception }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}
