/*
 * An object counts as AI-driven only in offline mode with an enabled AIDriver; such objects take
 * their display name from the AIDriver and all others from the Photon owner's nickname.
 */
namespace CarSoccer
{
    public static class PhotonViewExtensions
    {
        public static bool IsAI(this PhotonView view)
        {
            if(!PhotonNetwork.offlineMode)
                return false;
            var ai = view.GetComponent<AIDriver>();
            return ai != null && ai.enabled;
        }

        public static string OwnerName(this PhotonView view)
        {
            if(!PhotonNetwork.offlineMode)
                return view.owner.NickName;
            if(!view.IsAI())
                return view.owner.NickName;
            return view.GetComponent<AIDriver>().Nick;
        }
    }
}
