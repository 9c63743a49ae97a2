// Stand-in for Simple Car Controller's wheel.
using UnityEngine;

public class SCC_Wheel : MonoBehaviour
{
    public WheelCollider wheelCollider;
    public Transform wheelModel;
    public float rpm;
}
