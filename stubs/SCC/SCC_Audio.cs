// Stand-in for Simple Car Controller's engine sound: it keeps the engine's note, which the host's screen shows.
using UnityEngine;

public class SCC_Audio : MonoBehaviour
{
    internal float m_EngineRpm;

    public void UpdateSound(float rpm, float load)
    {
        m_EngineRpm = rpm;
    }
}
