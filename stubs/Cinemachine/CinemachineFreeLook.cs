// Stand-in for Cinemachine's free look virtual camera.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineFreeLook : MonoBehaviour
    {
        public Transform LookAt;
        public Transform Follow;
    }
}
