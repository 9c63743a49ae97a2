/*
 * Applies a body material loaded from Resources by skin index. Networked cars read the index as a
 * byte from their owner's custom properties in Start, and SetSkin writes it there.
 */
using UnityEngine;
using ExitGames.Client.Photon;

namespace CarSoccer
{
    public class CarSkin : Photon.MonoBehaviour
    {
        public Renderer TargetRenderer;

        void Start()
        {
            if (photonView == null)
                return;

            var skin = (byte)photonView.owner.CustomProperties["~"];

            ChangeSkin(skin);
        }

        public void ChangeSkin(int skin)
        {
            TargetRenderer.sharedMaterial = Resources.Load<Material>("Skins/carbody_" + skin);
        }

        public static void SetSkin(PhotonPlayer player, int skin)
        {
            player.CustomProperties["~"] = (byte)skin;
        }
    }
}
