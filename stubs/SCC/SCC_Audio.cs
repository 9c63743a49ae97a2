// Stand-in for Simple Car Controller's engine sound.
using UnityEngine;

public class SCC_Audio : MonoBehaviour
{
    public float EngineRPM { get; private set; }
    public float Pitch { get; private set; }

    public void UpdateSound(float rpm, float load)
    {
        EngineRPM = rpm;
        Pitch = 0.5f + load;
    }
}
