/*
 * Drives a revolver's ejector rod along its local z axis between two marker points. The rod is
 * dragged by a grabbing hand, sprung back forward when released, or run through one automatic
 * back-and-forth stroke on a trigger press. Each frame the rod position becomes a 0-to-1 ratio
 * from forward to rear. Crossing 0.9 plays the rear sound and, for a hand-driven stroke, ejects
 * through the revolver, while dropping under 0.1 plays the forward sound and rearms. The same
 * ratio pushes the casing in the previous chamber back by up to maxCasingPushDistance.
 */
using UnityEngine;
using FistVR;

internal class ManualRevolverEjectorRod : FVRInteractiveObject {
    public SingleActionRevolver Revolver;
    public Transform EjectorRod;
    public Transform Point_Rod_Forward;
    public Transform Point_Rod_Rearward;
    public AudioEvent AudEvent_RodBack;
    public AudioEvent AudEvent_RodForward;
    public float Speed_Forward = 10f;
    public float Speed_Held = 20f;
    public float SpringStiffness = 40f;
    public float EjectThreshold = 0.9f;

    public float maxCasingPushDistance = 0.025f;

    public bool debug;

    /// <summary>
    /// m_rodZ and both end values are local z coordinates taken from the two point transforms in
    /// Awake; the two ends may be in either order.
    /// </summary>
    private float m_rodZ; // Current rod position on the local z axis
    private float m_rodZ_forward;
    private float m_rodZ_rear;
    private float m_curSpeed;

    private bool m_isRearPlayed;
    private bool m_isForwardPlayed;

    private bool m_isAutoPushing;

    // 1 is going towards rear, -1 is going towards forward
    private int m_autoPushDir = 1;

    public override void Awake() {
        base.Awake();
        if (EjectorRod != null && Point_Rod_Forward != null && Point_Rod_Rearward != null) {
            m_rodZ_forward = Point_Rod_Forward.localPosition.z;
            m_rodZ_rear = Point_Rod_Rearward.localPosition.z;
            m_rodZ = m_rodZ_forward;
        }
    }

    private void Update() {
        if (Revolver == null || EjectorRod == null) return;

        bool held = IsHeld;
        float targetRodZ = m_rodZ_forward;

        // A trigger press on the revolver's hand while m_isStateToggled is set and the rod is not
        // held starts one full back-and-forth stroke.
        if (Revolver.m_hand != null && Revolver.m_hand.Input.TriggerDown && Revolver.m_isStateToggled && !held) {
            m_isAutoPushing = true;
            m_autoPushDir = 1; // Start by pushing back
        }

        if (m_isAutoPushing) {
            m_curSpeed = 0f; // Slide outside of spring system temporarily
            if (m_autoPushDir == 1) {
                // Auto-push runs at twice the held and forward speeds and turns around once it is
                // within 0.001 of an end.
                m_rodZ = Mathf.MoveTowards(m_rodZ, m_rodZ_rear, Speed_Held * 2f * Time.deltaTime);
                if (Mathf.Abs(m_rodZ - m_rodZ_rear) < 0.001f) {
                    m_autoPushDir = -1;
                }
            } else {
                m_rodZ = Mathf.MoveTowards(m_rodZ, m_rodZ_forward, Speed_Forward * 2f * Time.deltaTime);
                if (Mathf.Abs(m_rodZ - m_rodZ_forward) < 0.001f) {
                    m_isAutoPushing = false;
                    m_autoPushDir = 1;
                }
            }
        } else if (held && m_hand != null) {
            // Slide towards closest valid point towards rod
            Vector3 targetPos = GetClosestValidPoint(Point_Rod_Forward.position, Point_Rod_Rearward.position, m_hand.Input.Pos);
            // The hand is projected onto the segment between the two points and the result
            // converted to the revolver's local z; the rod follows at Speed_Held rather than
            // snapping there.
            targetRodZ = Revolver.transform.InverseTransformPoint(targetPos).z;
            m_curSpeed = 0f;
            m_rodZ = Mathf.MoveTowards(m_rodZ, targetRodZ, Speed_Held * Time.deltaTime);
        } else {
            // Accelerate towards forward position when not pushed back
            m_curSpeed = Mathf.MoveTowards(m_curSpeed, Speed_Forward, Time.deltaTime * SpringStiffness);
            m_rodZ = Mathf.MoveTowards(m_rodZ, targetRodZ, m_curSpeed * Time.deltaTime);
        }

        // Clamp anyway smoothly
        float minZ = Mathf.Min(m_rodZ_forward, m_rodZ_rear);
        float maxZ = Mathf.Max(m_rodZ_forward, m_rodZ_rear);
        m_rodZ = Mathf.Clamp(m_rodZ, minZ, maxZ);

        // Apply to local position [x and y should stay wherever they are]
        EjectorRod.localPosition = new Vector3(
            EjectorRod.localPosition.x,
            EjectorRod.localPosition.y,
            m_rodZ
        );

        // Calculate push sliding ratio [0 is forward, 1 is rearward]
        float slideRatio = Mathf.InverseLerp(m_rodZ_forward, m_rodZ_rear, m_rodZ);

        // Play audio and handle round eject timing
        if (slideRatio > EjectThreshold) {
            if (!m_isRearPlayed) {
                PlaySound(AudEvent_RodBack);
                m_isRearPlayed = true;
                m_isForwardPlayed = false;
                if (!m_isAutoPushing) { // Only eject manually if not auto pushing handled by controller
                    Revolver.EjectPrevCylinder();
                }
                if (debug) Debug.Log("ManualRevolverEjectorRod: Rod reached threshold. Ejecting.");
            }
        } else if (slideRatio < 0.1f) {
            if (!m_isForwardPlayed) {
                PlaySound(AudEvent_RodForward);
                m_isForwardPlayed = true;
                m_isRearPlayed = false;
            }
        }

        // Push the visual round/casing in the revolver chamber slightly back
        int pushChamberIndex = Revolver.PrevChamber;
        // The casing pushed is in the chamber the revolver reports as previous, or two back when
        // IsAccessTwoChambersBack is set.
        if (Revolver.IsAccessTwoChambersBack) {
            pushChamberIndex = Revolver.PrevChamber2;
        }

        if (Revolver.Cylinder != null && Revolver.Cylinder.Chambers != null && pushChamberIndex < Revolver.Cylinder.Chambers.Length) {
            FVRFireArmChamber pushChamber = Revolver.Cylinder.Chambers[pushChamberIndex];
            if (pushChamber != null) {
                if (pushChamber.IsFull && pushChamber.ProxyRound != null) {
                    // The casing moves back in proportion to the rod: at full travel with the
                    // default 0.025 it sits 0.025 behind its seat on local z.
                    pushChamber.ProxyRound.localPosition = new Vector3(0, 0, -slideRatio * maxCasingPushDistance);
                }
            }
        }
    }

    private void PlaySound(AudioEvent aud) {
        // Nothing plays when no revolver is assigned.
        if (aud != null && Revolver != null) {
            Revolver.PlayAudioAsHandling(aud, transform.position);
        }
    }
}
