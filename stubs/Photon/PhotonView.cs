// Stand-in for PUN classic's PhotonView: view id, owner, observed components, RPCs and ownership takeover.
using System.Collections.Generic;
using UnityEngine;

public class PhotonView : Photon.MonoBehaviour
{
    internal static readonly Dictionary<int, PhotonView> s_Views = new Dictionary<int, PhotonView>();

    int m_ViewId;
    public int ownerId;
    public OwnershipOption ownershipTransfer;
    public List<Component> ObservedComponents = new List<Component>();

    public int viewID
    {
        get { return m_ViewId; }
        set
        {
            // Setting an id registers the view but leaves ownerId unchanged. PUN also sets ownerId
            // to viewID / 1000, so id 2001 would give owner 2.
            m_ViewId = value;
            s_Views[value] = this;
        }
    }

    public PhotonPlayer owner { get { return PhotonPlayer.Find(ownerId); } }

    // A view whose owner is not in the room (a scene view) belongs to the master client.
    public bool isMine
    {
        get { return PhotonNetwork.offlineMode || ownerId == PhotonNetwork.player.ID || owner == null && PhotonNetwork.isMasterClient; }
    }

    public static PhotonView Get(Component component)
    {
        return component.GetComponent<PhotonView>();
    }

    public static PhotonView Find(int viewID)
    {
        PhotonView view;
        s_Views.TryGetValue(viewID, out view);
        return view;
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (PhotonNetwork.offlineMode || target == PhotonTargets.All)
            Run(methodName, parameters);
        PhotonNetwork.Send(target == PhotonTargets.All ? Wire.Rpc : Wire.RpcAll, viewID, methodName, parameters);
    }

    internal void Run(string methodName, object[] parameters)
    {
        foreach (var b in GetComponents<MonoBehaviour>())
            PhotonNetwork.Invoke(b, methodName, true, parameters);
    }

    public void RequestOwnership()
    {
        if (ownershipTransfer != OwnershipOption.Takeover)
            return;
        if (PhotonNetwork.offlineMode)
            ownerId = PhotonNetwork.player.ID;
        PhotonNetwork.Send(Wire.Own, viewID, PhotonNetwork.player.ID);
    }

    void OnDestroy()
    {
        PhotonView view;
        if (s_Views.TryGetValue(m_ViewId, out view) && ReferenceEquals(view, this))
            s_Views.Remove(m_ViewId);
    }
}
