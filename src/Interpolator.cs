/*
 * Keeps the last 15 timestamped position, rotation and velocity samples in a ring buffer. For a
 * given time it either blends the two samples around it or returns an end sample flagged for
 * extrapolation. It also keeps a smoothed offset between remote and local clocks.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace CarSoccer
{
    public class Interpolator
    {
        public class State
        {
            public Vector3 Position;
            public Quaternion Rotation;
            public Vector3 Velocity;
            public float Timestamp;
        }

        public struct Result
        {
            public Vector3 Position;
            public Quaternion Rotation;
            public Vector3 TargetVelocity;
            public bool ShouldExtrapolate;
            public float TimeReminder;
        }

        #region Properties

        /// <summary>
        /// float.MinValue marks that no offset sample has been taken yet.
        /// </summary>
        public float LocalTimeOffset { get; set; } = float.MinValue;

        #endregion

        public Interpolator()
        {
            for (int i = 0; i < m_States.Length; i++)
                m_States[i] = new State();
        }

        private const float kIntegrationRate = 0.1f;
        private readonly State[] m_States = new State[15];
        private int m_HeadIdx;
        private int m_TailIdx;
        private bool m_Full = false;

        private int PrevIdx(int index)
        {
            int prev = index - 1;
            if (prev < 0)
                prev = m_States.Length - 1;
            return prev;
        }

        /// <summary>
        /// Returns the slot at the tail for the caller to fill, and advances the tail. Once all 15
        /// slots are in use, the head advances too, so the oldest sample is overwritten.
        /// </summary>
        public State AddState()
        {
            int len = m_States.Length;
            State res = m_States[m_TailIdx];
            m_TailIdx = (m_TailIdx + 1) % len;
            if (m_Full)
            {
                m_HeadIdx = (m_HeadIdx + 1) % len;
            }
            else
            {
                // The buffer counts as full when the tail catches up with the head, which happens
                // on the 15th add.
                m_Full = m_HeadIdx == m_TailIdx;
            }

            return res;
        }

        int LastIdx()
        {
            return PrevIdx(m_TailIdx);
        }

        int NextIdx(int idx)
        {
            return (idx + 1)%m_States.Length;
        }

        /// <summary>
        /// A time before the oldest sample returns that sample. Otherwise the first pair with t
        /// after the earlier timestamp and no later than the second is blended: samples at 1.0 and
        /// 1.2 with t = 1.05 give progress 0.25. If no pair matches, the newest sample is returned
        /// with the time past it in TimeReminder.
        /// </summary>
        public Result GetInterpolatedState(float t)
        {
            int idx = m_HeadIdx;
            int nextIdx = NextIdx(idx);

            var result = new Result();

            if (t < m_States[m_HeadIdx].Timestamp)
            {
                State res1 = m_States[m_HeadIdx];
                result.Position = res1.Position;
                result.Rotation = res1.Rotation;
                result.TargetVelocity = res1.Velocity;
                result.ShouldExtrapolate = true;
                return result;
            }

            while (nextIdx != LastIdx())
            {
                nextIdx = NextIdx(idx);
                State state1 = m_States[idx];
                State state2 = m_States[nextIdx];
                if (state1.Timestamp < t && state2.Timestamp >= t)
                {
                    float progress = (t - state1.Timestamp) / (state2.Timestamp - state1.Timestamp);
                    Vector3 pos = Vector3.Lerp(state1.Position, state2.Position, progress);
                    Quaternion rot = Quaternion.Slerp(state1.Rotation, state2.Rotation, progress);
                    result.Position = pos;
                    result.Rotation = rot;
                    result.TargetVelocity = state2.Velocity;
                    return result;
                }

                idx = NextIdx(idx);
            }

            result.ShouldExtrapolate = true;
            State state = m_States[LastIdx()];
            result.Position = state.Position;
            result.Rotation = state.Rotation;
            result.TargetVelocity = state.Velocity;
            result.TimeReminder = t - state.Timestamp;
            return result;
        }

        public void UpdateTimeOffset(float remoteTime, float localRealTime)
        {
            if (LocalTimeOffset == float.MinValue)
            {
                LocalTimeOffset = remoteTime - localRealTime;
                return;
            }

            // Exponential smoothing with weights 0.9 and 0.1: an offset of 2.0 and a new sample of
            // 3.0 give 2.1.
            LocalTimeOffset = LocalTimeOffset * 0.9f + (remoteTime - localRealTime) * kIntegrationRate;
        }
    }
}
