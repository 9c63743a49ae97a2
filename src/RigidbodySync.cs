/*
 * Syncs a Rigidbody over Photon once GameManager reports the game has started. The writer sends
 * position, rotation, velocity and spin, and also stores its own state in the Interpolator when
 * ownership is Takeover. Readers drop stale packets, snap to the first sample, queue each sample
 * timed from the game start and update the clock offset. On clients that don't own the view,
 * Update plays back the interpolated state 0.1 seconds behind, blends over one second after an
 * owner change and extrapolates by velocity when the Interpolator says to.
 */
using System.Collections;
using UnityEngine;
using WaitForSeconds = UnityEngine.WaitForSeconds;

namespace CarSoccer
{
    public class RigidbodySync:Photon.MonoBehaviour
    {
        public bool ForceLocalControl { get; set; }

        public bool ExtrapolationEnabled = true;
        double m_StartTime;

        bool m_WasExtrapolating;
        /// <summary>
        /// Starting at float.MinValue lets the first Update's time always pass the
        /// never-go-backwards check.
        /// </summary>
        float m_LastInterpolationTime = float.MinValue;
        /// <summary>
        /// float.MinValue keeps the owner-change blend off until OnOwnerChanged is first called.
        /// </summary>
        float m_OwnerChangeTime = float.MinValue;
        bool m_HasData;
        readonly Interpolator m_Interpolator = new Interpolator();

        Rigidbody m_Rigidbody;
        double m_LastTimestamp;

        public float LocalTimeOffset
        {
            get { return m_Interpolator.LocalTimeOffset; }
            set { m_Interpolator.LocalTimeOffset = value; }
        }

        IEnumerator Start()
        {
            while(!GameManager.GameStarted)
                yield return null;
            m_StartTime = GameManager.StartTime;
            m_Rigidbody = GetComponent<Rigidbody>();
        }

        void Update()
        {
            if(photonView.isMine)
                return;
            if(!m_HasData)
                return;
            if(ForceLocalControl)
                return;
            // Playback runs 0.1 seconds behind the sender clock mapped to local time; a time
            // earlier than the last one used is skipped, so playback never goes backwards.
            float time = Time.realtimeSinceStartup + m_Interpolator.LocalTimeOffset - 0.1f;
            if(time < m_LastInterpolationTime)
                return;
            Interpolator.Result state = m_Interpolator.GetInterpolatedState(time);
            m_LastInterpolationTime = time;
            m_Rigidbody.velocity = state.TargetVelocity;
            const float kOwnerChangeMaxDuration = 1;
            if(Time.time < m_OwnerChangeTime + kOwnerChangeMaxDuration)
            {
                // t runs from 0 to 1 over the second after an owner change, so 0.25 seconds after
                // it the position is a quarter of the way from the current transform to the
                // interpolated one.
                float t = Time.time - m_OwnerChangeTime;
                state.Position = Vector3.Lerp(transform.position,state.Position,t);
            }

            if(state.ShouldExtrapolate && ExtrapolationEnabled)
            {
                // Only the first extrapolating frame jumps ahead by velocity times the remaining
                // time; later frames leave movement to the velocity set above, and rotation is not
                // updated.
                if(!m_WasExtrapolating)
                    transform.position = state.Position + state.TargetVelocity * state.TimeReminder;
                m_WasExtrapolating = true;
            }
            else
            {
                transform.position = state.Position;
                transform.rotation = state.Rotation;
                m_WasExtrapolating = false;
            }
        }

        public void OnPhotonSerializeView(PhotonStream stream,PhotonMessageInfo info)
        {
            // m_Rigidbody is assigned only after the game starts, so nothing is sent or read
            // before that.
            if(!m_Rigidbody)
                return;
            if(stream.isWriting)
            {
                if(photonView.ownershipTransfer == OwnershipOption.Takeover)
                {
                    double time = (float)(PhotonNetwork.time - m_StartTime);
                    Interpolator.State state = m_Interpolator.AddState();
                    state.Position = m_Rigidbody.position;
                    state.Rotation = m_Rigidbody.rotation;
                    state.Timestamp = (float)time;
                    state.Velocity = m_Rigidbody.velocity;
                    m_LastTimestamp = PhotonNetwork.time;
                }
                stream.SendNext(m_Rigidbody.position);
                stream.SendNext(m_Rigidbody.rotation);
                stream.SendNext(m_Rigidbody.velocity);
                stream.SendNext(m_Rigidbody.angularVelocity);
            }
            else
            {
                double senderTime = info.timestamp;
                // A packet stamped earlier than the last accepted one is dropped, so late arrivals
                // never overwrite newer data.
                if(senderTime < m_LastTimestamp)
                    return;

                var controlledPosition = (Vector3)stream.ReceiveNext();
                var controlledRotation = (Quaternion)stream.ReceiveNext();
                var controlledVelocity = (Vector3)stream.ReceiveNext();
                var controlledSpin = (Vector3)stream.ReceiveNext();
                m_Rigidbody.angularVelocity = controlledSpin;
                if(!m_HasData)
                {
                    m_Rigidbody.position = controlledPosition;
                    m_Rigidbody.rotation = controlledRotation;
                    m_HasData = true;
                }

                float syncTime = (float)(senderTime - m_StartTime);
                Interpolator.State state = m_Interpolator.AddState();
                state.Position = controlledPosition;
                state.Rotation = controlledRotation;
                state.Velocity = controlledVelocity;
                state.Timestamp = syncTime;
                m_LastTimestamp = senderTime;
                m_Interpolator.UpdateTimeOffset(syncTime,Time.realtimeSinceStartup);
            }
        }

        public void OnOwnerChanged()
        {
            m_OwnerChangeTime = Time.time;
        }
    }
}
