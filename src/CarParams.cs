/*
 * Tuning asset for one car: a price and three drivetrain multipliers, limited in the inspector to
 * 0.5–2 and loaded by index from Resources under Params.
 */
using UnityEngine;

namespace CarSoccer
{
	[CreateAssetMenu]
	public class CarParams : ScriptableObject
	{
		public const float MaxMultiplier = 2f;
		public const float MinMultiplier = 0.5f;

		public int Price;

		public static  CarParams Load(int index)
		{
		    return Resources.Load<CarParams>("Params/params_" + index); 
		}
		
        [Range(MinMultiplier, MaxMultiplier)]
		public float AccelerationMultiplier = 1;
		[Range(MinMultiplier, MaxMultiplier)]
		public float MaxSpeedMultiplier = 1;
		[Range(MinMultiplier, MaxMultiplier)]
		public float BrakeMultiplier = 1;
    }
}
