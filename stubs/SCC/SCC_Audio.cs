// Stand-in for Simple Car Controller's engine sound.
using UnityEngine;

public class SCC_Audio : MonoBehaviour
{
    public void UpdateSound(float rpm, float load)
    {
    }
}
