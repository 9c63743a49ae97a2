// Stand-in for Simple Car Controller's drivetrain.
using UnityEngine;

public class SCC_Drivetrain : MonoBehaviour
{
    [System.Serializable]
    public class SCC_Wheels
    {
        public SCC_Wheel wheelCollider;
        public bool isSteering;
        public float steeringAngle = 30;
    }

    public SCC_Wheels[] wheels;
    // engineTorque and brakeTorque act as forces (N) on the body; maximumSpeed is in m/s.
    public float engineTorque = 10000, brakeTorque = 15000, maximumSpeed = 25;
    public float inputGas, inputBrake, inputSteering, processedGas, engineRPM;

    void FixedUpdate()
    {
        var body = GetComponent<Rigidbody>();
        float speed = Vector3.Dot(body.velocity, transform.forward), steer = 0;
        bool grounded = false;
        processedGas = Mathf.Clamp(inputGas, 0, 1);
        foreach (var w in wheels)
        {
            var c = w.wheelCollider.wheelCollider;
            grounded |= c.isGrounded;
            w.wheelCollider.rpm = speed * 60 / (2 * System.MathF.PI * c.radius);
            if (w.isSteering)
                steer = w.steeringAngle * Mathf.Clamp(inputSteering, -1, 1);
        }
        engineRPM = Mathf.Lerp(800, 7000, Mathf.Abs(speed) / maximumSpeed);
        GetComponent<SCC_Audio>().UpdateSound(engineRPM, engineRPM / 7000);
        if (!grounded)
            return;
        // Brake slows the car, then reverses it up to a third of top speed.
        float push = (speed < maximumSpeed ? processedGas * engineTorque : 0)
            - (speed > -maximumSpeed / 3 ? Mathf.Clamp(inputBrake, 0, 1) * brakeTorque : 0);
        body.AddForce(transform.forward * push);
        // Yaw rate of a 2.5 m wheelbase at this steering angle and speed; wheels spinning at a standstill turn it as at 2 m/s.
        float yaw = (Mathf.Abs(speed) < 2 && push != 0 ? System.MathF.Sign(push) * 2 : speed) * System.MathF.Tan(steer * System.MathF.PI / 180) / 2.5f;
        Vector3 up = transform.up, right = transform.right;
        body.angularVelocity += up * (yaw - Vector3.Dot(body.angularVelocity, up));
        body.velocity -= right * (Vector3.Dot(body.velocity, right) * Mathf.Clamp(10 * Time.fixedDeltaTime, 0, 1));
    }
}
