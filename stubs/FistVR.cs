// Stand-in for the game Hot Dogs, Horseshoes & Hand Grenades (namespace FistVR), which hosts the mod
// and does not run here: just the members that the mod's scripts and the game's part call. Objects
// keep the state the scripts read and set; sound and haptics print one console line each.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FistVR {
    public enum FireArmRoundType { a9_19_Parabellum, a357_Magnum, a12g_Shotgun }

    public enum FireArmRoundClass { FMJ, JHP }

    public enum FVRPooledAudioType { GenericClose }

    public class AudioEvent {
        public string Name;
    }

    public static class SM {
        public static void PlayCoreSound(FVRPooledAudioType type, AudioEvent aud, Vector3 pos) {
            Console.WriteLine("Sound " + aud.Name + " (" + type + ") at " + pos);
        }
    }

    public class FVRObject {
        public GameObject Prefab;

        public GameObject GetGameObject() {
            return Prefab;
        }
    }

    public static class AM {
        // Filled by the host: the round prefab of each type and class.
        public static readonly Dictionary<FireArmRoundType, Dictionary<FireArmRoundClass, FVRObject>> RoundPrefabs = new Dictionary<FireArmRoundType, Dictionary<FireArmRoundClass, FVRObject>>();

        public static FVRObject GetRoundSelfPrefab(FireArmRoundType type, FireArmRoundClass roundClass) {
            return RoundPrefabs[type][roundClass];
        }
    }

    public class HandInput {
        public Vector3 Pos;
        public bool TriggerDown;
    }

    public class FVRHapticBuzzProfile {
        public string Name;
    }

    public class FVRHandBuzzer {
        public FVRHapticBuzzProfile Buzz_BeginInteraction = new FVRHapticBuzzProfile { Name = "BeginInteraction" };
    }

    public class FVRViveHand : MonoBehaviour {
        public HandInput Input = new HandInput();
        public FVRHandBuzzer Buzzer = new FVRHandBuzzer();
        public FVRInteractiveObject CurrentInteractable;

        public void Buzz(FVRHapticBuzzProfile profile) {
            Console.WriteLine("Buzz " + profile.Name + " on " + name);
        }

        public void ForceSetInteractable(FVRInteractiveObject interactable) {
            CurrentInteractable = interactable;
        }
    }

    public class FVRInteractiveObject : MonoBehaviour {
        public FVRViveHand m_hand;

        public bool IsHeld { get { return m_hand != null; } }

        public virtual void Awake() {
        }

        public virtual bool IsInteractable() {
            return true;
        }

        public virtual void BeginInteraction(FVRViveHand hand) {
            m_hand = hand;
            hand.CurrentInteractable = this;
        }

        public virtual void EndInteraction(FVRViveHand hand) {
            m_hand = null;
            if (hand != null && hand.CurrentInteractable == this) hand.CurrentInteractable = null;
        }

        public void ForceBreakInteraction() {
            if (m_hand != null) EndInteraction(m_hand);
        }

        // The point of the segment a-b closest to p.
        public Vector3 GetClosestValidPoint(Vector3 a, Vector3 b, Vector3 p) {
            Vector3 ab = b - a;
            float lengthSquared = Vector3.Dot(ab, ab);
            if (lengthSquared < 1e-12f) return a;
            return a + ab * Mathf.Clamp(Vector3.Dot(p - a, ab) / lengthSquared, 0f, 1f);
        }
    }

    public class FVRPhysicalObject : FVRInteractiveObject {
        public Rigidbody RootRigidbody;
        public FVRInteractiveObject AltGrip;
    }

    public class FVRFireArm : FVRPhysicalObject {
        public List<FVRFireArmChamber> FChambers = new List<FVRFireArmChamber>();

        public void PlayAudioAsHandling(AudioEvent aud, Vector3 pos) {
            Console.WriteLine("Sound " + aud.Name + " on " + name + " at " + pos);
        }
    }

    public class FVRFireArmRound : FVRPhysicalObject {
        public FireArmRoundType RoundType;
        public FireArmRoundClass RoundClass;
    }

    public class FVRFireArmChamber : FVRInteractiveObject {
        public FVRFireArm Firearm;
        public FireArmRoundType RoundType;
        public Transform ProxyRound;
        public bool IsFull;
        public bool IsSpent;
        public bool IsAccessible;
        FVRFireArmRound m_round;

        public FVRFireArmRound GetRound() {
            return m_round;
        }

        // Fills the chamber with an unspent round of that kind, or empties it when round is null.
        public void SetRound(FVRFireArmRound round, bool animate) {
            m_round = round;
            IsFull = round != null;
            IsSpent = false;
        }

        // Empties the chamber and hands back the round that was in it.
        public FVRFireArmRound EjectRound(Vector3 pos, Vector3 velocity, Vector3 angularVelocity, bool ignoreSpent) {
            FVRFireArmRound round = m_round;
            SetRound(null, false);
            return round;
        }
    }

    public class SingleActionRevolverCylinder {
        public FVRFireArmChamber[] Chambers;
    }

    public class SingleActionRevolver : FVRFireArm {
        public SingleActionRevolverCylinder Cylinder;
        public int CurChamber;
        public bool IsAccessTwoChambersBack;
        public bool m_isStateToggled;

        public int PrevChamber { get { return (CurChamber + Cylinder.Chambers.Length - 1) % Cylinder.Chambers.Length; } }
        public int PrevChamber2 { get { return (CurChamber + Cylinder.Chambers.Length - 2) % Cylinder.Chambers.Length; } }

        // Ejects the round of the chamber that the loading gate opens on.
        public void EjectPrevCylinder() {
            FVRFireArmChamber chamber = Cylinder.Chambers[IsAccessTwoChambersBack ? PrevChamber2 : PrevChamber];
            chamber.EjectRound(chamber.transform.position, Vector3.zero, Vector3.zero, true);
        }
    }
}
