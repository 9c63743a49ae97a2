/*
 * Controls a networked car. The owning client scales its SCC_Drivetrain from the saved car's
 * parameters, tracks air time, and handles jumps, double jumps and self-righting. Every copy
 * blends gravity by speed and gets a random kick on each score change. Remote copies have input
 * and drivetrain turned off and show a name label. Grounded checks read the wheel colliders cached
 * in Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CarSoccer
{
    public class CarController : Photon.MonoBehaviour
	{
	    private bool m_InputEnabled = true;

		public float JumpVelocity;
		public float NoGasJumpVelocity;
		public float FlipVelocity;
		public float WallRideSpeed = 30f;
		public float GoalJumpVelocityChange = 100f;
		public Vector3 ForcePositionOffset;
		public Vector3 ForceDirection;

		private bool m_CanDoubleJump;
		private float m_FlipCheckStartTime = float.MaxValue;
		private float m_LastJumpTime;
		private SCC_Drivetrain m_Drivetrain;
		private WheelCollider[] m_WheelColliders;
		private Rigidbody m_Rigidbody;
		private bool m_IsAI;
		private float m_AirTime;

	    public Team Team
	    {
	        get { return photonView.IsAI() ? GetComponent<AIDriver>().Team : GameManager.GetTeam(photonView.owner); }
	    }

	    public void DisableInput()
	    {
	        GetComponent<SCC_Inputs>().enabled = false;
	        GetComponent<CarBoost>().enabled = false;
	        m_InputEnabled = false;
	    }

	    public void EnableInput()
	    {
            GetComponent<SCC_Inputs>().enabled = true;
            GetComponent<CarBoost>().enabled = true;
            m_InputEnabled = true;
        }

        /// <summary>
        /// Multiplies the current values, so repeated calls compound; a 1.5 acceleration multiplier
        /// turns 400 torque into 600.
        /// </summary>
        private void Setup(CarParams @params)
        {
            m_Drivetrain.engineTorque *= @params.AccelerationMultiplier;
            m_Drivetrain.maximumSpeed *= @params.MaxSpeedMultiplier;
            m_Drivetrain.brakeTorque *= @params.BrakeMultiplier;
        }

        #region Unity Hooks

        private void Start()
		{
			m_IsAI = photonView.IsAI();
			m_Rigidbody = GetComponent<Rigidbody>();
			m_WheelColliders = GetComponentsInChildren<WheelCollider>();
			
			if (photonView.isMine)
			{
				m_Drivetrain = GetComponent<SCC_Drivetrain>();

			    var @params = CarParams.Load(CarSelectionUI.SelectedCarId);
			    Setup(@params);

                if(!photonView.IsAI())
			        gameObject.name = "MY CAR";
            }
			else
			{
				// Copies owned by other clients neither read local input nor run the drivetrain.
				GetComponent<SCC_Inputs>().enabled = false;
				GetComponent<SCC_Drivetrain>().enabled = false;
			}

			GameManager.ScoreChanged += OnScoreChanged;

		    // Every car except the local human player's own gets a name label.
		    if (photonView.isMine && !photonView.IsAI())
		        return;

            Color color = Team == Team.Blue ? Color.blue : Color.yellow;
			color.a = 0.5f;
			PlayerNameUI.ShowLabel(transform, photonView.OwnerName(), color);
		}

		void OnDestroy()
		{
			GameManager.ScoreChanged -= OnScoreChanged;
		}

		private void OnScoreChanged(string playerName, bool ownGoal)
		{
			// The vertical part is forced non-negative so the kick never points downward, and its
			// length is at most 1 before scaling.
			Vector3 force = UnityEngine.Random.insideUnitSphere;
			force.y = Mathf.Abs(force.y);

			m_Rigidbody.AddForceAtPosition(force * GoalJumpVelocityChange, transform.position + transform.forward * 2, ForceMode.VelocityChange);
		}

		private void OnCollisionEnter(Collision collision)
		{
			if (!photonView.isMine)
				return;

			if (collision.transform.CompareTag("Ball"))
				collision.transform.GetComponent<BallTakeover>().TakeOver();
		}

		public bool IsMine { get { return photonView.isMine; } }

		private void Update()
		{
			if (!photonView.isMine)
				return;

			UpdateFlipping();

			// Air time is tracked before the input check, so the double-jump window stays correct
			// while input is disabled.
			bool grounded = GroundedWheelCount >= 2;
			if (grounded)
				m_AirTime = 0;
			if (!grounded)
				m_AirTime += Time.deltaTime;

		    if (!m_InputEnabled)
                return;

		    if(!m_IsAI && UniversalInput.GetButtonDown("Jump"))
				Jump();
		}

		private void FixedUpdate()
		{
			Vector3 gravity = Physics.gravity;
			Vector3 customGravity = transform.up * gravity.y;

			bool grounded = GroundedWheelCount >= 2;
			float groundedFactor = 0f;
			if (grounded)
				groundedFactor = m_Rigidbody.velocity.magnitude / WallRideSpeed;

			var finalGravity = Vector3.Lerp(gravity, customGravity, groundedFactor);
			Gravity = finalGravity;
			m_Rigidbody.AddForce(finalGravity, ForceMode.Acceleration);
		}

		public Vector3 Gravity { get; private set; }

		private void UpdateFlipping()
		{
			// A car nearly at rest with no wheel grounded starts a one-second timer; any movement
			// or ground contact resets it to the float.MaxValue sentinel.
			if (m_Rigidbody.velocity.sqrMagnitude < 0.01f && GroundedWheelCount == 0)
			{
				if (m_FlipCheckStartTime == float.MaxValue)
					m_FlipCheckStartTime = Time.time;
			}
			else
			{
				m_FlipCheckStartTime = float.MaxValue;
			}

			if (Time.time > m_FlipCheckStartTime + 1f)
			{
				// After a full second stuck, a push along the car's down, one unit to its right,
				// tips it over, and the timer resets.
				m_Rigidbody.AddForceAtPosition(transform.up * FlipVelocity * -1, transform.position + transform.right, ForceMode.VelocityChange);
				m_FlipCheckStartTime = float.MaxValue;
			}
		}

	    private static Dictionary<int, float> s_TimeOffsets = new Dictionary<int, float>();

	    void LateUpdate()
	    {
            // Keyed by owner id, so cars sharing an owner overwrite one entry.
            s_TimeOffsets[photonView.ownerId] = GetComponent<RigidbodySync>().LocalTimeOffset;
	    }

        public static float GetLocalTimeOffset(int photonId)
        {
            float offset;
            // TryGetValue leaves offset at 0 for owners never recorded.
            s_TimeOffsets.TryGetValue(photonId, out offset);
            return offset;
        }

		#endregion

		public void Jump(bool forceUpwardsJump = false)
		{
			if (Time.time < m_LastJumpTime + 300f / 1000f)
				return;

			int nrGrounded = GroundedWheelCount;
			if (nrGrounded > 0)
				m_CanDoubleJump = false;

			// A double jump is allowed only between 0.3 s and 0.8 s of air time, and only after an
			// upward jump armed it; any wheel contact disarms it.
			bool doubleJump = m_CanDoubleJump && m_AirTime > 0.3f && m_AirTime < 0.8f;

			if (nrGrounded < 2 && !doubleJump)
				return;

			m_LastJumpTime = Time.time;

			float gas = m_Drivetrain.processedGas;

			Vector3 velocity = m_Rigidbody.velocity;
			Vector3 horizontalDirection = velocity.normalized;
			// The jump goes upward when gas is under half, when forced, when moving against the
			// car's facing, or when the car is nearly upside down. A stationary car normalizes to
			// a zero vector with dot 0, so with gas it jumps forward.
			if (gas < 0.5f || forceUpwardsJump || 
				Vector3.Dot(horizontalDirection, transform.forward) < 0 ||
				Vector3.Dot(transform.up, Vector3.down) > 0.8f)
			{
				m_Rigidbody.AddForce(transform.up * NoGasJumpVelocity * (doubleJump ? 0.7f : 1), ForceMode.VelocityChange);
				// A first upward jump arms the double jump; the 70% double jump disarms it.
				m_CanDoubleJump = !doubleJump;
			}
			else
			{
				m_CanDoubleJump = false;

                // Offset and direction are car-local, so the impulse follows the car's
                // orientation.
                Vector3 localPos = transform.TransformPoint(ForcePositionOffset);
				velocity = transform.TransformDirection(ForceDirection);
				Vector3 forceDir = velocity.normalized;

				m_Rigidbody.AddForceAtPosition(forceDir * JumpVelocity, localPos, ForceMode.VelocityChange);
                LastForwardJumpTime = Time.time;
			}
		}

	    public float LastForwardJumpTime
	    {
	        get; private set;
	    }

		private int GroundedWheelCount
		{
			get
			{
				if (m_WheelColliders == null)
					return 0;

				int groundCount = 0;
				foreach (var wheelCollider in m_WheelColliders)
				{
					if (wheelCollider.isGrounded)
						groundCount++;
				}
				return groundCount;
			}
		}
    }
}
