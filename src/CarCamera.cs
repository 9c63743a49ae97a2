/*
 * Moves a follow target each frame to drive a Cinemachine FreeLook for the locally owned car. In
 * ball mode, the camera looks at a group weighting car and ball equally and follows a point beyond
 * the car from that group, raised by Height. In the other mode, it looks at a helper transform
 * that trails the car's rotation and follows a point behind and above it. The Camera button
 * toggles modes, and the helper object is destroyed with this component.
 */
using Cinemachine;
using UnityEngine;

namespace CarSoccer
{
    public class CarCamera : Photon.MonoBehaviour
    {
        public float Distance = 14.0f;
        public float Height = 6.0f;

        private bool m_IsBallCameraMode = true;
        private bool m_MaybeGrounded;
        private Transform m_GroupTransform;

        private Transform m_LookAtTarget;
        private CinemachineFreeLook m_FreeLook;
        private Transform m_CamFollowTarget;

        private void Start()
        {
            if (!photonView.isMine)
            {
                return;
            }

            if (BallTakeover.Instance == null)
            {
                return;
            }

            // The helper also becomes the brain's world-up override, so the camera's up follows
            // the helper's rotation.
            m_LookAtTarget = new GameObject().transform;

            FindObjectOfType<CinemachineBrain>().m_WorldUpOverride = m_LookAtTarget;

            m_FreeLook = FindObjectOfType<CinemachineFreeLook>();
            m_CamFollowTarget = transform.Find("CamTarget");

            m_GroupTransform = FindObjectOfType<CinemachineTargetGroup>().transform;
            var ball = BallTakeover.Instance.transform;
            // Replaces every group target with this car and the ball at half weight each.
            FindObjectOfType<CinemachineTargetGroup>().m_Targets = new CinemachineTargetGroup.Target[] {
                new CinemachineTargetGroup.Target()
                {
                    weight = 0.5f,
                    target = transform,
                },
                new CinemachineTargetGroup.Target()
                {
                    weight = 0.5f,
                    target = ball,
                }
            };

            m_FreeLook.LookAt = m_GroupTransform;
            m_FreeLook.Follow = m_CamFollowTarget;
        }

        private void Update()
        {
            if (UniversalInput.GetButtonDown("Camera"))
            {
                SwitchMode();
            }
        }

        private void SwitchMode()
        {
            m_IsBallCameraMode = !m_IsBallCameraMode;
            if (m_IsBallCameraMode)
            {
                // Resetting the helper's rotation restores world up while in ball mode.
                m_LookAtTarget.transform.rotation = Quaternion.identity;

                m_FreeLook.LookAt = m_GroupTransform;
            }
            else
            {
                m_FreeLook.LookAt = m_LookAtTarget;
            }
        }

        private void LateUpdate()
        {
            if (!photonView.isMine)
            {
                return;
            }

            if (m_IsBallCameraMode)
            {
                // Places the car between camera and ball group: with the car at the origin and the
                // group 10 units along +z, the follow target is at z -14, y 6.
                var vector = transform.position - m_FreeLook.LookAt.position;
                var direction = vector.normalized;
                var d = direction * Distance;
                var position = transform.position + d;
                position.y += Height;
                // Keeps the follow target at least 1 unit above ground.
                position.y = Mathf.Max(1.0f, position.y);
                m_CamFollowTarget.position = position;
            }
            else
            {
                m_LookAtTarget.transform.position = transform.position;
                // The helper eases toward the car's rotation at rate 10; for 1.8 seconds after a
                // forward jump the rate is 0, which holds the helper's rotation still.
                var angularToleranceTime = 10.0f;
                if (Time.time < GetComponent<CarController>().LastForwardJumpTime + 1.8f)
                {
                    angularToleranceTime = 0.0f;
                }
                m_LookAtTarget.transform.rotation = Quaternion.Lerp(m_LookAtTarget.rotation, transform.rotation, Time.deltaTime * angularToleranceTime);
                // Offsets along the helper's own axes, so the camera position tilts with the
                // smoothed orientation.
                var d = -m_LookAtTarget.forward * Distance;
                var position = m_LookAtTarget.position + d + m_LookAtTarget.up * Height;
                position.y = Mathf.Max(1.0f, position.y);
                Debug.DrawLine(position, m_LookAtTarget.position, Color.yellow);
                m_CamFollowTarget.position = position;
            }
        }

        private void OnDestroy()
        {
            if (m_LookAtTarget)
            {
                Destroy(m_LookAtTarget.gameObject);
            }
        }
    }
}
