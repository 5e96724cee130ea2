/*
 * Replaces instant chamber loading with hand-driven sliding along ChamberSeatedPoint's local z
 * axis. A matching held round touching this trigger becomes the loading round, and Update moves it
 * along the axis by the hand's drag until it seats past loadThreshold or is pulled back past
 * extractThreshold. Grabbing this object while the chamber holds a round runs the reverse path:
 * the proxy round slides out and, past extractThreshold, a fresh round goes to the hand and the
 * chamber is emptied. A live, unheld round in a tilted chamber creeps out under gravity and ejects
 * once it slides far enough. Loading and extraction exclude each other through m_loadingRound and
 * m_isExtracting.
 */
using FistVR;
using UnityEngine;

internal class ManualChamberLoad : FVRInteractiveObject {
    public FVRFireArmChamber chamber;
    public Transform ChamberSeatedPoint;
    
    public Collider vanillaChamberCollider;

    public AudioEvent AudEvent_ShellInStart;
    public AudioEvent AudEvent_ShellIn;
    public AudioEvent AudEvent_ShellOutStart;
    public AudioEvent AudEvent_ShellOut;

    public bool debug;

    private FVRFireArmRound m_loadingRound;
    private float m_handStartLocalZ;
    private float m_roundStartLocalZ;
    private bool m_isExtracting;
    private float m_gravitySlideZ;

    /// <summary>
    /// Both thresholds are z positions in ChamberSeatedPoint's local space, where 0 is seated and
    /// negative values are pulled back out of the chamber.
    /// </summary>
    public float loadThreshold = -0.005f;
    public float extractThreshold = -0.05f;

    public override void Awake() {
        base.Awake();
        if (chamber == null) {
            chamber = GetComponent<FVRFireArmChamber>();
        }
        
        if (vanillaChamberCollider != null) {
            // The assigned collider is switched off at startup, so it plays no part while this
            // component handles loading.
            vanillaChamberCollider.enabled = false;
            if (debug) Debug.Log("ManualChamberLoad: Disabled specified vanilla chamber collider.");
        }
    }

    private void Update() {
        if (chamber == null || ChamberSeatedPoint == null) return;

        if (m_loadingRound != null) {
            FVRViveHand hand = m_loadingRound.m_hand;
            // If the round has left the hand, the constraint is dropped; the return also skips
            // extraction and gravity handling for this frame.
            if (hand == null || !m_loadingRound.IsHeld) {
                m_loadingRound = null;
                return;
            }
            Vector3 handLocalPos = ChamberSeatedPoint.InverseTransformPoint(hand.transform.position);
            float currentHandZ = handLocalPos.z;
            float dragDelta = currentHandZ - m_handStartLocalZ;
            // The round moves by the hand's change in depth since loading began; for example, a
            // round starting at -0.03 with the hand moving +0.026 gives -0.004, which passes the
            // default -0.005 load threshold.
            float targetRoundZ = m_roundStartLocalZ + dragDelta;

            if (targetRoundZ >= loadThreshold) {
                // Round seated
                PlaySound(AudEvent_ShellIn);
                // Interaction is ended and the held object destroyed after the chamber takes the
                // round, so no loose copy of it stays in the scene.
                m_loadingRound.EndInteraction(hand);
                chamber.SetRound(m_loadingRound, false);
                Destroy(m_loadingRound.gameObject);
                m_loadingRound = null;
                if (debug) Debug.Log("ManualChamberLoad: Round successfully seated.");
            } else if (targetRoundZ < extractThreshold) {
                // Pulled out too far
                m_loadingRound = null;
                if (debug) Debug.Log("ManualChamberLoad: Loading aborted.");
            } else {
                // Constrain round
                m_loadingRound.transform.position = ChamberSeatedPoint.TransformPoint(new Vector3(0, 0, targetRoundZ));
                m_loadingRound.transform.rotation = ChamberSeatedPoint.rotation;
            }
        }

        if (m_isExtracting) {
            // Letting go mid-extraction snaps the visible round back to the seated position.
            if (!IsHeld || m_hand == null) {
                m_isExtracting = false;
                if (chamber.ProxyRound != null) {
                    chamber.ProxyRound.localPosition = Vector3.zero;
                }
                return;
            }
            Vector3 handLocalPos = ChamberSeatedPoint.InverseTransformPoint(m_hand.transform.position);
            float currentHandZ = handLocalPos.z;
            float dragDelta = currentHandZ - m_handStartLocalZ;
            float targetRoundZ = m_roundStartLocalZ + dragDelta;

            if (targetRoundZ <= extractThreshold) {
                // Round extracted
                PlaySound(AudEvent_ShellOut);
                
                FVRFireArmRound round = chamber.GetRound();
                if (round != null) {
                    // A new round object is spawned from the prefab for the chamber's round type
                    // and the chambered round's class, handed to the same hand, and only then is
                    // the chamber emptied.
                    GameObject spawnedRound = UnityEngine.Object.Instantiate(
                        AM.GetRoundSelfPrefab(chamber.RoundType, round.RoundClass).GetGameObject(),
                        ChamberSeatedPoint.position,
                        ChamberSeatedPoint.rotation
                    );
                    FVRFireArmRound roundComponent = spawnedRound.GetComponent<FVRFireArmRound>();
                    m_hand.ForceSetInteractable(roundComponent);
                    roundComponent.BeginInteraction(m_hand);
                    
                    chamber.SetRound(null, false);
                }

                // EndInteraction also resets the proxy round's position to zero.
                EndInteraction(m_hand);
                m_isExtracting = false;
                m_gravitySlideZ = 0f;
                if (debug) Debug.Log("ManualChamberLoad: Round successfully extracted.");
            } else {
                // Move the visible round along with the hand
                if (chamber.ProxyRound != null) {
                    chamber.ProxyRound.localPosition = new Vector3(0, 0, targetRoundZ);
                }
            }
        }

        // Drop out due to gravity
        if (chamber.IsFull && !chamber.IsSpent && chamber.IsAccessible && !IsHeld && m_loadingRound == null) {
            // Get angle between chamber forward direction and Vector3.up
            float angleFromUp = Vector3.Angle(chamber.transform.forward, Vector3.up);
            
            // An angle above 110 degrees means the chamber's forward axis points at least 20
            // degrees below horizontal.
            if (angleFromUp > 110f) {
                // The round slides at 0.2 units per second, so reaching the default -0.05 extract
                // threshold takes 0.25 s of continuous tilt.
                m_gravitySlideZ -= Time.deltaTime * 0.2f;
                if (m_gravitySlideZ <= extractThreshold) {
                    PlaySound(AudEvent_ShellOut);
                    chamber.EjectRound(ChamberSeatedPoint.position, -ChamberSeatedPoint.forward * 0.5f, UnityEngine.Random.onUnitSphere, false);
                    m_gravitySlideZ = 0f;
                    if (debug) Debug.Log("ManualChamberLoad: Round dropped out due to gravity.");
                } else if (chamber.ProxyRound != null) {
                    chamber.ProxyRound.localPosition = new Vector3(0, 0, m_gravitySlideZ);
                }
            } else if (m_gravitySlideZ < 0f) {
                // Once the chamber is tilted back, the round returns toward seated at 0.5 per
                // second, faster than it slid out.
                m_gravitySlideZ = Mathf.MoveTowards(m_gravitySlideZ, 0f, Time.deltaTime * 0.5f);
                if (chamber.ProxyRound != null) {
                    chamber.ProxyRound.localPosition = new Vector3(0, 0, m_gravitySlideZ);
                }
            }
        }
    }

    private void OnTriggerStay(Collider other) {
        // Loading starts only into an accessible, empty chamber while no load or extraction is
        // running, so a second round touching the trigger is ignored.
        if (chamber == null || ChamberSeatedPoint == null || !chamber.IsAccessible || chamber.IsFull || m_loadingRound != null || m_isExtracting) return;

        FVRFireArmRound round = other.GetComponentInParent<FVRFireArmRound>();
        // Only a round held in a hand and matching the chamber's RoundType is accepted.
        if (round != null && round.IsHeld && round.RoundType == chamber.RoundType) {
            FVRViveHand hand = round.m_hand;
            if (hand != null) {
                PlaySound(AudEvent_ShellInStart);
                m_loadingRound = round;
                m_handStartLocalZ = ChamberSeatedPoint.InverseTransformPoint(hand.transform.position).z;
                m_roundStartLocalZ = ChamberSeatedPoint.InverseTransformPoint(m_loadingRound.transform.position).z;
                if (debug) Debug.Log("ManualChamberLoad: Round entered loading zone. Restricting path.");
            }
        }
    }

    public override bool IsInteractable() {
        // Grabbing this object is allowed only while a round sits in an accessible chamber; that
        // grab is what starts extraction.
        return chamber != null && chamber.IsFull && chamber.IsAccessible;
    }

    public override void BeginInteraction(FVRViveHand hand) {
        base.BeginInteraction(hand);
        if (chamber != null && chamber.IsFull && chamber.IsAccessible) {
            PlaySound(AudEvent_ShellOutStart);
            m_isExtracting = true;
            m_handStartLocalZ = ChamberSeatedPoint.InverseTransformPoint(hand.transform.position).z;
            float startZ = 0f;
            if (chamber.ProxyRound != null) {
                // Starting from the proxy's current z keeps the round where gravity sliding left
                // it instead of jumping it back to zero.
                startZ = chamber.ProxyRound.localPosition.z;
            }
            m_roundStartLocalZ = startZ;
        }
    }

    public override void EndInteraction(FVRViveHand hand) {
        base.EndInteraction(hand);
        m_isExtracting = false;
        if (chamber != null && chamber.ProxyRound != null) {
            chamber.ProxyRound.localPosition = Vector3.zero;
        }
    }

    private void PlaySound(AudioEvent aud) {
        if (aud != null) {
            if (chamber != null && chamber.Firearm != null) {
                // Falls back to the pooled core sound when there is no firearm to play handling
                // audio through.
                chamber.Firearm.PlayAudioAsHandling(aud, transform.position);
            } else {
                SM.PlayCoreSound(FVRPooledAudioType.GenericClose, aud, transform.position);
            }
        }
    }
}
