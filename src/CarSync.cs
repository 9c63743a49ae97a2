/*
 * Replicates steering, wheel rpm and engine rpm as three bytes per update. Remote copies use them
 * to drive engine audio and to spin and steer the wheel models.
 */
using UnityEngine;

namespace CarSoccer
{
    public class CarSync : Photon.MonoBehaviour
    {
        private float m_Steering;
        private float m_WheelsRpm;
        private SCC_Audio m_Audio;

        private float m_EngineRpm;

        private float m_WheelRotation;

        private SCC_Drivetrain.SCC_Wheels[] m_Wheels;
        private SCC_Drivetrain m_Drivetrain;

        void Start()
        {
            m_Drivetrain = GetComponent<SCC_Drivetrain>();
            m_Audio = GetComponent<SCC_Audio>();
            m_Wheels = m_Drivetrain.wheels;
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            // Start has not run yet, so there is nothing to send or apply.
            if (m_Drivetrain == null)
                return;

            if (stream.isWriting)
            {
                // Maps steering -1..1 to 0..254; 0 packs to 127 and unpacks back to 0.
                float steeringPacked = (m_Drivetrain.inputSteering + 1) * 127;
                float wheelPacked = Mathf.Clamp(m_Drivetrain.wheels[0].wheelCollider.rpm, -1000, 1000);
                stream.SendNext((byte)steeringPacked);
                // Clamped rpm ±1000 is shifted to 0..2000 and divided by 10 to fit a byte. For
                // example, 350 rpm becomes 135 and returns as 350, in 10-rpm steps.
                stream.SendNext((byte)((wheelPacked + 1000) / 10));
                // Engine rpm travels in 100-rpm steps.
                stream.SendNext((byte)(m_Drivetrain.engineRPM / 100));
            }
            else if (stream.isReading)
            {
                m_Steering = (byte)stream.ReceiveNext() / 127f - 1f;
                m_WheelsRpm = ((byte)stream.ReceiveNext()) * 10 - 1000;
                m_EngineRpm = ((byte)stream.ReceiveNext()) * 100;
            }
        }

        void Update()
        {
            if (photonView.isMine)
                return;

            m_Audio.UpdateSound(m_EngineRpm, m_EngineRpm / 7000);

            // rpm × 6 gives degrees per second (360/60).
            m_WheelRotation += m_WheelsRpm * 6 * Time.deltaTime;

            foreach (var wheel in m_Wheels)
            {
                var wheelModel = wheel.wheelCollider.wheelModel;
                var wheelCollider = wheel.wheelCollider.wheelCollider;
                float steerAngle = 0;
                if (wheel.isSteering)
                {
                    steerAngle = wheel.steeringAngle * m_Steering;
                }

                // Models sit at each collider's center, rotated by the shared spin and, for
                // steering wheels, by the scaled steer angle.
                var pos = wheelCollider.transform.TransformPoint(wheelCollider.center);

                wheelModel.transform.position = pos;
                wheelModel.transform.rotation = wheelCollider.transform.rotation * Quaternion.Euler(m_WheelRotation, steerAngle, 0);
            }
        }
    }
}
