/*
 * Drives a car without player input by writing steering, gas and brake into its drivetrain each
 * frame. It acts only on the client that owns the photon view, and only while not paused. Start
 * caches three things: the goal positions flattened to ground level, the ball and its rigidbody,
 * and the capsule's height and radius for casts. Update aims at a point behind the ball on the
 * side away from the opponent goal, or at a remembered retreat point near its own goal. It derives
 * steering from the signed angle to that point, then overrides gas and brake in a fixed order
 * where later checks win.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CarSoccer
{
    public class AIDriver : Photon.MonoBehaviour
    {
        private float m_LastVisibilityCheckTime;
        private Vector3 m_MyGoalPosition;
        private Vector3 m_OpponentGoalPosition;
        private int m_BallLayerMask;
        private float m_ForceMultiplier;
        private float m_LastJumpTime;
        private Vector3 m_TargetPoint;
        private float m_Radius;
        private Rigidbody m_BallRigidbody;
        private CarController m_CarController;
        private SCC_Drivetrain m_Drivetrain;
        private Rigidbody m_Rigidbody;
        private Transform m_Ball;
        private float m_RaycastHeight;

        public Team Team { get; set; }

        /// <summary>
        /// Nicks released by disabled bots, shared by all instances and handed out again first in,
        /// first out.
        /// </summary>
        private static List<string> s_NickPool = new List<string>();

        private void OnEnable()
        {
            if (s_NickPool.Count == 0)
            {
                // With the pool empty, a name from Bot0 to Bot999 is made (the int overload
                // excludes 1000), so two bots can get the same nick.
                Nick = "Bot" + Random.Range(0, 1000);
            }
            else
            {
                Nick = s_NickPool[0];
                s_NickPool.RemoveAt(0);
            }

            // Turns off the SCC_Inputs component on this object; OnDisable does not turn it back
            // on.
            GetComponent<SCC_Inputs>().enabled = false;
        }

        private void OnDisable()
        {
            // Returns the nick to the pool so the next enabled bot reuses it.
            s_NickPool.Add(Nick);
        }

        private void Start()
        {
            var myTeam = Team;

            m_BallLayerMask = 1 << LayerMask.NameToLayer("Ball");
            var goals = FindObjectsOfType<GoalTrigger>();
            // Single throws unless exactly one GoalTrigger matches the team; the goal position is
            // the point on its collider closest to the world origin.
            m_MyGoalPosition = goals.Single(i => i.Team == myTeam).GetComponent<Collider>().ClosestPoint(Vector3.zero);
            m_OpponentGoalPosition = goals.Single(i => i.Team == GameManager.OtherTeam(myTeam)).GetComponent<Collider>().ClosestPoint(Vector3.zero);

            // Flattened so later distances and directions are measured in the ground plane.
            m_MyGoalPosition.y = 0.0f;
            m_OpponentGoalPosition.y = 0.0f;
            m_CarController = GetComponent<CarController>();
            m_Ball = BallTakeover.Instance.transform;
            // The ball's own contact multiplier, used below to predict how hard a hit would push
            // the ball.
            m_ForceMultiplier = m_Ball.GetComponent<ApplyForceOnContact>().Multiplier;
            m_BallRigidbody = m_Ball.GetComponent<Rigidbody>();
            m_Drivetrain = GetComponent<SCC_Drivetrain>();
            m_Rigidbody = GetComponent<Rigidbody>();
            var p = GetComponentInChildren<CapsuleCollider>();
            // Cast height is the world y of the capsule centre; the capsule radius sizes the
            // sphere cast.
            m_RaycastHeight = p.transform.TransformPoint(p.center).y;
            m_Radius = p.radius;
        }

        public string Nick { get; set; }

        public void Update()
        {
            if (!photonView.isMine)
            {
                return;
            }

            if (Paused)
            {
                return;
            }

            if (m_Ball == null)
            {
                return;
            }

            // If the first thing between car and ball is tagged Stadium, the remembered target is
            // cleared and no input is written this frame, so the drivetrain keeps its last values.
            if (Physics.Linecast(transform.position, m_Ball.position,
                out RaycastHit t) && t.collider.CompareTag("Stadium"))
            {
                m_TargetPoint = Vector3.zero;
                return;
            }


            // Predicts the ball half a second ahead, flattened: a ball at (10,2,0) moving at
            // (4,0,0) gives (12,0,0).
            var ballLandingPointXZ = m_Ball.position + m_BallRigidbody.velocity * 0.5f;
            ballLandingPointXZ.y = 0.0f;

            var carPointXZ = transform.position;
            carPointXZ.y = 0.0f;

            var opponentGoalDirectionXZ = (m_OpponentGoalPosition - ballLandingPointXZ).normalized;
            // Moves the aim 3 units back from the predicted ball, away from the opponent goal, so
            // the car approaches with the goal beyond the ball.
            ballLandingPointXZ -= opponentGoalDirectionXZ * 3.0f;

            Vector3 targetPoint;
            // Vector3.zero marks "no remembered target"; a nonzero value is a retreat point set in
            // an earlier frame.
            if (m_TargetPoint != Vector3.zero)
            {
                targetPoint = m_TargetPoint;
            }
            else
            {
                targetPoint = ballLandingPointXZ;
            }

            var brake = 0.0f;
            var gas = 1.0f;

            var distanceToTarget = (carPointXZ - targetPoint).magnitude;

            var rayOrigin = carPointXZ + Vector3.up * m_RaycastHeight;
            var carToBallVector = ballLandingPointXZ + Vector3.up * m_RaycastHeight - rayOrigin;
            var carToBallDirection = carToBallVector.normalized;

            // Within 50 units, a sphere the size of the capsule is cast toward the ball on the
            // ball layer to judge what a hit would do.
            if (distanceToTarget < 50.0f)
            {
                if (Physics.SphereCast(new Ray(rayOrigin, carToBallVector), m_Radius, out t, 50.0f,
                    m_BallLayerMask))
                {
                    var nextBallPossition = ballLandingPointXZ + m_BallRigidbody.velocity;

                    // The ball's push direction is taken as the reversed hit normal, flattened and
                    // normalised.
                    var ballPossitionAfterFlick = -t.normal;

                    ballPossitionAfterFlick.y = 0.0f;
                    ballPossitionAfterFlick.Normalize();
                    // Predicted ball velocity after a hit is the current velocity plus the push
                    // direction times the larger of the car's speed and 60% of its maximum speed,
                    // times the multiplier.
                    var ballPossitionAfterFlick2 = m_BallRigidbody.velocity + ballPossitionAfterFlick * Mathf.Max(m_Rigidbody.velocity.magnitude, m_Drivetrain.maximumSpeed * 0.6f) * m_ForceMultiplier;

                    // A hit is worth taking only if the ball would end nearer the opponent goal
                    // than when left alone, and the push is within about 46 degrees of the goal
                    // direction (dot above 0.7).
                    var goToGoal = (ballLandingPointXZ + ballPossitionAfterFlick2 - m_OpponentGoalPosition).sqrMagnitude
                        < (nextBallPossition - m_OpponentGoalPosition).sqrMagnitude;

                    var ss = Vector3.Dot(opponentGoalDirectionXZ, ballPossitionAfterFlick);
                    var angle = 0.7f;
                    var cond = goToGoal && ss > angle;
                    if (cond)
                    {
                        // Jumps only when facing the ball closely (dot above 0.9), at most once
                        // per 5 seconds, and when the target is nearer than the distance covered
                        // in one second at current speed.
                        if (Vector3.Dot(carToBallDirection, transform.forward) > 0.9f)
                        {
                            if (Time.time >= m_LastJumpTime + 5.0f)
                            {
                                if ((targetPoint - carPointXZ).sqrMagnitude < m_Rigidbody.velocity.sqrMagnitude)
                                {
                                    m_LastJumpTime = Time.time;
                                    m_CarController.Jump(false);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Otherwise the bot retreats to a random point 4 units from its own goal.
                        // The point is remembered, so later frames keep heading there.
                        var r = Random.insideUnitSphere;
                        r.y = 0.0f;
                        r.Normalize();
                        targetPoint = m_MyGoalPosition + r * 4.0f;
                        targetPoint.y = 0.0f;
                        m_TargetPoint = targetPoint;

                        // If the ball lies on the line to the retreat point, the aim shifts
                        // sideways from the hit point by the car's speed so the path goes around
                        // the ball.
                        if (Physics.Linecast(carPointXZ + Vector3.up * m_RaycastHeight, targetPoint + Vector3.up * m_RaycastHeight, out RaycastHit half, m_BallLayerMask))
                        {
                            targetPoint = half.point + Vector3.Cross(Vector3.up, half.normal) * m_Rigidbody.velocity.magnitude;
                        }
                    }
                }
                else
                {
                    // Clears the retreat point whenever the cast misses the ball.
                    m_TargetPoint = Vector3.zero;
                }
            }
            else
            {
                // Clears the retreat point whenever the target is 50 units or more away.
                m_TargetPoint = Vector3.zero;
            }

            // The ball is heading toward the car and will close the gap within a second, so the
            // car brakes and calls Jump(true).
            if (Vector3.Dot(m_BallRigidbody.velocity.normalized, carToBallDirection) < 0.0f)
            {
                if (carToBallVector.sqrMagnitude < m_BallRigidbody.velocity.sqrMagnitude)
                {
                    brake = 1.0f;
                    gas = 0.0f;
                    m_CarController.Jump(true);
                }
            }

            var direction = (targetPoint - carPointXZ).normalized;
            var angleBetween = Vector3.SignedAngle(transform.forward, direction, Vector3.up);
            // Full lock is reached at 60 degrees; for example, 30 degrees gives 0.5.
            var steering = angleBetween / 180.0f * 3.0f;
            steering = Mathf.Clamp(steering, -1.0f, 1.0f);

            // Brakes when the retreat point is less than one second away at the current speed.
            if (m_TargetPoint != Vector3.zero)
            {
                var dis = Vector3.Distance(carPointXZ, m_TargetPoint);
                if (dis < m_Rigidbody.velocity.magnitude)
                {
                    brake = 1;
                    gas = 0;
                }
            }

            // A target more than 140 degrees off brakes the car; between 45 and 140 degrees the
            // car coasts with neither gas nor brake.
            if (Mathf.Abs(angleBetween) > 140.0f)
            {
                brake = 1.0f;
                gas = 0;
            }
            else if (System.Math.Abs(angleBetween) > 45.0f)
            {
                brake = 0;
                gas = 0.0f;
            }

            // Below 5 units per second, full gas overrides every earlier brake or coast decision.
            if (m_Rigidbody.velocity.magnitude < 5.0f)
            {
                brake = 0;
                gas = 1.0f;
            }

            m_Drivetrain.inputSteering = steering;
            m_Drivetrain.inputGas = gas;
            m_Drivetrain.inputBrake = brake;
        }

        /// <summary>
        /// Starts true, so the bot does nothing until another script sets it false.
        /// </summary>
        public bool Paused { private get; set; } = true;
    }
}
