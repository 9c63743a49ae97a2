// Stand-in for Cinemachine's brain on the camera.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineBrain : MonoBehaviour
    {
        public Transform m_WorldUpOverride;

        void LateUpdate()
        {
            var cam = FindObjectOfType<CinemachineFreeLook>();
            if (!cam.Follow || !cam.LookAt)
                return;
            // Sits on Follow facing LookAt; real FreeLook orbits at a distance.
            transform.position = cam.Follow.position;
            transform.rotation = Quaternion.LookRotation(cam.LookAt.position - transform.position,
                m_WorldUpOverride ? m_WorldUpOverride.up : Vector3.up);
        }
    }
}
