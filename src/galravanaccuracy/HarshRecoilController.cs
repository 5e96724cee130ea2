/*
 * Makes a firearm fly out of the hand when it is fired without a second grip. Each frame it
 * compares every chamber's spent flag with the last frame's to detect a shot, and on a shot while
 * held with no AltGrip it rolls against disarmChance. A passing roll buzzes the hand, forces the
 * grip to break, switches off the weapon's enabled colliders for a quarter second and kicks the
 * root rigidbody back, up and into a spin with random spread. Initialization retries every frame
 * until the weapon and its chamber list exist, since shot detection needs a per-chamber baseline
 * first.
 */
using FistVR;
using UnityEngine;
using System.Collections.Generic;

internal class HarshRecoilController : MonoBehaviour {
    public FVRFireArm weapon;
    // Chance to disarm when firing one-handed. 0 to 1.
    public float disarmChance = 1f;
    public float recoilForceUp = 4.0f;
    public float recoilForceBack = 6.0f;
    public float recoilTorque = 12.0f;
    public float recoilRandomness = 1.5f; // Random variation in recoil

    public bool debug;

    /// <summary>
    /// One entry per chamber index holding IsSpent as seen last frame; a shot is a false-to-true
    /// change, so a chamber that is already spent when the baseline is taken does not count until
    /// it reads unspent again.
    /// </summary>
    private List<bool> lastFrameSpent = new List<bool>();
    private List<Collider> disabledColliders = new List<Collider>();
    private float colliderRestoreTimer = 0f;
    private bool initialized = false;

    private void Start() {
        TryInitialize();
    }

    private void Update() {
        if (!initialized) {
            TryInitialize();
            // Returning here means the first frame after a successful initialization only sets the
            // baseline and cannot report a shot.
            return;
        }

        if (weapon == null || weapon.FChambers == null) {
            return;
        }

        // Handle collider restoration timer
        if (colliderRestoreTimer > 0f) {
            colliderRestoreTimer -= Time.deltaTime;
            if (colliderRestoreTimer <= 0f) {
                // RestoreColliders runs once, when the countdown set by DisableColliders crosses
                // zero.
                RestoreColliders();
            }
        }

        for (int i = 0; i < weapon.FChambers.Count; i++) {
            FVRFireArmChamber chamber = weapon.FChambers[i];
            if (chamber == null) {
                continue;
            }

            if (i >= lastFrameSpent.Count) {
                // Safety check in case chambers count changed, though rare for guns
                lastFrameSpent.Add(chamber.IsSpent);
            }

            bool isSpentNow = chamber.IsSpent;
            bool fired = isSpentNow && !lastFrameSpent[i];
            
            lastFrameSpent[i] = isSpentNow;

            if (fired) {
                // Check if held in one hand (no alt grip)
                if (weapon.IsHeld && weapon.AltGrip == null) {
                    // Random.value lies in 0 to 1 inclusive, so with the default disarmChance of 1
                    // every one-handed shot disarms.
                    if (UnityEngine.Random.value <= disarmChance) {
                        if (debug) Debug.Log("HarshRecoilController: Weapon fired one-handed. Applying recoil physics and disarming.");
                        FVRViveHand hand = weapon.m_hand;
                        if (hand != null) {
                            hand.Buzz(hand.Buzzer.Buzz_BeginInteraction);
                        }
                        // The grip is released before the impulse below is applied to the
                        // rigidbody.
                        weapon.ForceBreakInteraction();
                        DisableColliders();

                        Rigidbody rb = weapon.RootRigidbody;
                        if (rb != null) {
                            // VelocityChange ignores mass: with defaults the kick is 6 back plus 4
                            // up, about 7.2 m/s, plus a random offset of up to 1.5 in any
                            // direction.
                            Vector3 force = -weapon.transform.forward * recoilForceBack + weapon.transform.up * recoilForceUp;
                            Vector3 randomForce = UnityEngine.Random.insideUnitSphere * recoilRandomness;
                            rb.AddForce(force + randomForce, ForceMode.VelocityChange);

                            Vector3 torque = weapon.transform.right * recoilTorque;
                            // Spin is about the weapon's right axis at 12 by default, with random
                            // spread of three times recoilRandomness, 4.5 at defaults.
                            Vector3 randomTorque = UnityEngine.Random.insideUnitSphere * (recoilRandomness * 3f);
                            rb.AddTorque(torque + randomTorque, ForceMode.VelocityChange);
                        }
                    }
                }
            }
        }
    }

    private void DisableColliders() {
        disabledColliders.Clear();
        // Only colliders that were enabled are recorded, so RestoreColliders re-enables exactly
        // those and leaves colliders that were already off untouched.
        Collider[] colliders = weapon.GetComponentsInChildren<Collider>();
        foreach (Collider col in colliders) {
            if (col != null && col.enabled) {
                col.enabled = false;
                disabledColliders.Add(col);
            }
        }
        colliderRestoreTimer = 0.25f; // Re-enable collisions after a quarter second
    }

    private void RestoreColliders() {
        for (int i = 0; i < disabledColliders.Count; i++) {
            if (disabledColliders[i] != null) {
                disabledColliders[i].enabled = true;
            }
        }
        disabledColliders.Clear();
    }

    private void TryInitialize() {
        if (weapon == null) {
            weapon = GetComponent<FVRFireArm>();
        }
        if (weapon != null && weapon.FChambers != null) {
            lastFrameSpent.Clear();
            for (int i = 0; i < weapon.FChambers.Count; i++) {
                if (weapon.FChambers[i] != null) {
                    lastFrameSpent.Add(weapon.FChambers[i].IsSpent);
                } else {
                    lastFrameSpent.Add(false);
                }
            }
            initialized = true;
        }
    }
}
