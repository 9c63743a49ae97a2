// Stand-in for Cinemachine's target group.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineTargetGroup : MonoBehaviour
    {
        [System.Serializable]
        public struct Target
        {
            public Transform target;
            public float weight;
        }

        public Target[] m_Targets = new Target[0];

        void LateUpdate()
        {
            Vector3 sum = Vector3.zero;
            float total = 0;
            foreach (var t in m_Targets)
            {
                if (!t.target)
                    continue;
                sum += t.target.position * t.weight;
                total += t.weight;
            }
            // Weighted average only; real groups default to the bounding-box centre.
            if (total > 0)
                transform.position = sum * (1 / total);
        }
    }
}
