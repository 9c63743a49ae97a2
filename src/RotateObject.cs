/*
 * Spins the object about its local up axis at Speed degrees per second, independent of frame rate.
 */
using UnityEngine;

namespace CarSoccer
{
    public class RotateObject:MonoBehaviour
    {
        public float Speed = 90;

        void Update()
        {
            transform.Rotate(Vector3.up,Time.deltaTime * Speed);
        }
    }
}
