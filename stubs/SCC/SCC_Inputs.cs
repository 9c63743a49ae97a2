// Stand-in for Simple Car Controller's player input.
using UnityEngine;

public class SCC_Inputs : MonoBehaviour
{
    void Update()
    {
        Set(CarSoccer.UniversalInput.GetAxis("Vertical"), CarSoccer.UniversalInput.GetAxis("Horizontal"));
    }

    // Input switched off leaves the car coasting, not holding the last pedal.
    void OnDisable()
    {
        Set(0, 0);
    }

    void Set(float vertical, float horizontal)
    {
        var drivetrain = GetComponent<SCC_Drivetrain>();
        drivetrain.inputGas = Mathf.Max(0, vertical);
        drivetrain.inputBrake = Mathf.Max(0, -vertical);
        drivetrain.inputSteering = horizontal;
    }
}
