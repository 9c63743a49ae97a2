/*
 * Manages a car's nitro, a store of up to 3 seconds that drains while Nitro is held. While
 * boosting, the car is pushed forward in FixedUpdate and gas is kept at least 0.5. Only the owned,
 * non-AI car reads input and drives the shared NitroUI. Effects reach every client through
 * RpcNitro, which plays the sound, shows particles and sets a 2-second end time that non-owners
 * use to hide them.
 */
using UnityEngine;

namespace CarSoccer
{
    public class CarBoost : Photon.MonoBehaviour
    {
        public float Force = 100.0f;
        public AudioClip NitroSound;

        private const float kMaxBoost = 3.0f;

        private SCC_Drivetrain m_Drivetrain;
        private AudioSource m_Source;
        private ParticleSystem m_Particles;
        private bool m_Mine;

        /// <summary>
        /// Shared by all cars and looked up once; each Awake hides it until boost is added.
        /// </summary>
        private static NitroUI s_UI;

        private bool m_Boosting;
        private float m_Boost;
        private float m_RemoteNitroEndTime;
        private Rigidbody m_Rigidbody;

        private void Awake()
        {
            m_Source = GetComponent<AudioSource>();
            m_Rigidbody = GetComponent<Rigidbody>();
            m_Particles = GetComponentInChildren<ParticleSystem>();
            m_Drivetrain = GetComponent<SCC_Drivetrain>();

            if (s_UI == null)
            {
                s_UI = FindObjectOfType<NitroUI>();
            }

            s_UI.gameObject.SetActive(false);
            m_Particles.gameObject.SetActive(false);
        }

        private void Start()
        {
            m_Mine = photonView.isMine && !photonView.IsAI();
        }

        public void AddBoost(float v)
        {
            m_Boost += v;
            // Clamped to 0..3, so adding 3 to a store of 2.5 gives 3, shown as a full bar.
            m_Boost = Mathf.Clamp(m_Boost, 0, kMaxBoost);
            if (s_UI && m_Mine)
            {
                s_UI.FillAmount = m_Boost / kMaxBoost;
                s_UI.gameObject.SetActive(true);
            }
        }

        private void Update()
        {
            if (UniversalInput.GetButton("Nitro") && m_Mine)
            {
                // Drains one unit per second held, so a full store lasts 3 seconds.
                m_Boost -= Time.deltaTime;
                m_Boost = Mathf.Max(0.0f, m_Boost);
                m_Boosting = m_Boost > 0.0f;

                if (s_UI != null && s_UI != null)
                {
                    s_UI.FillAmount = m_Boost / kMaxBoost;
                }

                if (m_Boosting && (!m_Particles.isPlaying || Time.time > m_RemoteNitroEndTime - 1.0f))
                {
                    // The RPC starts the effect and is sent again a second before the others' effect
                    // would end, so clients get one refresh a second and not one per frame.
                    photonView.RPC("RpcNitro", PhotonTargets.All);
                }

                if (m_Boost <= 0.0f && s_UI != null)
                {
                    s_UI.gameObject.SetActive(false);
                }
            }
            else if (m_Mine)
            {
                // Releasing the button stops the owner's boost and particles at once.
                m_Particles.gameObject.SetActive(false);
                m_Boosting = false;
            }

            if (m_Boosting)
            {
                // m_Boosting is only ever set where m_Mine holds, so on other clients it stays
                // false and this does not run.
                m_Drivetrain.inputGas = Mathf.Max(0.5f, m_Drivetrain.inputGas);
            }

            // Non-owners hide the particles once 2 seconds pass without a fresh RPC.
            if (m_Particles.isPlaying && !m_Mine)
            {
                if (Time.time > m_RemoteNitroEndTime)
                {
                    m_Particles.gameObject.SetActive(false);
                }
            }
        }

        [PunRPC]
        private void RpcNitro()
        {
            Debug.Log("rpc nitro");
            m_Source.clip = NitroSound;
            m_Source.Play();

            m_Particles.gameObject.SetActive(true);

            m_RemoteNitroEndTime = Time.time + 2.0f;
        }

        private void FixedUpdate()
        {
            if (!m_Boosting)
            {
                return;
            }

            // Acceleration mode ignores mass, so Force is applied directly as acceleration.
            m_Rigidbody.AddForce(transform.forward * Force, ForceMode.Acceleration);
        }
    }
}
