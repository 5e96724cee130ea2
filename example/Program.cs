// The game's part: builds the objects as the game's prefabs would, puts the mod's scripts on them,
// calls the scripts' messages frame by frame while it moves the hand, and prints what each job did.
using System;
using System.Collections.Generic;
using System.Linq;
using FistVR;
using UnityEngine;

/// <summary>
/// Builds each scene by hand as plain objects. Nothing runs Unity's lifecycle here, so Awake,
/// Start, Update and OnTriggerStay are sent by name through SendMessage. The order of each setup
/// step matters as noted below.
/// </summary>
internal static class Program {
    /// <summary>
    /// Each call makes a fresh hand at the origin. Its Input starts with Pos zero and TriggerDown
    /// false.
    /// </summary>
    public static FVRViveHand Hand() {
        return new GameObject("Hand").AddComponent<FVRViveHand>();
    }

    /// <summary>
    /// The position is local to the parent, so the child follows the parent's rotation. For
    /// example, Child("Chamber", pistol, 0.05f) sits 5 cm along the pistol's own z.
    /// </summary>
    static GameObject Child(string name, Transform parent, float z) {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.localPosition = new Vector3(0f, 0f, z);
        return go;
    }

    /// <summary>
    /// An AudioEvent here carries only a name, which the stubs print when the sound is played.
    /// </summary>
    static AudioEvent Sound(string name) {
        return new AudioEvent { Name = name };
    }

    /// <summary>
    /// The Collider goes on first because Offer passes it to OnTriggerStay through
    /// GetComponent&lt;Collider&gt;. The class is always FMJ, the only class Loader registers in
    /// AM.RoundPrefabs.
    /// </summary>
    public static FVRFireArmRound Round(FireArmRoundType type) {
        GameObject go = new GameObject("Round");
        go.AddComponent<Collider>();
        FVRFireArmRound round = go.AddComponent<FVRFireArmRound>();
        round.RoundType = type;
        round.RoundClass = FireArmRoundClass.FMJ;
        return round;
    }

    // A pistol held in one hand, its chamber loaded, with the recoil script started.
    public static HarshRecoilController Pistol(FVRViveHand hand) {
        GameObject go = new GameObject("Pistol");
        go.AddComponent<Collider>();
        // The slide's collider sits on a child, so CollidersOn, which searches the children too,
        // sees two colliders.
        Child("Slide", go.transform, 0f).AddComponent<Collider>();
        FVRFireArm pistol = go.AddComponent<FVRFireArm>();
        pistol.RootRigidbody = go.AddComponent<Rigidbody>();
        FVRFireArmChamber chamber = Child("Chamber", go.transform, 0.05f).AddComponent<FVRFireArmChamber>();
        chamber.Firearm = pistol;
        // SetRound clears IsSpent, so a shot has to be marked spent after this call, as Main and
        // the tests do.
        chamber.SetRound(Round(FireArmRoundType.a9_19_Parabellum), false);
        pistol.FChambers.Add(chamber);
        // The hand takes hold before the recoil script is added and started.
        pistol.BeginInteraction(hand);
        HarshRecoilController recoil = go.AddComponent<HarshRecoilController>();
        recoil.debug = true;
        recoil.SendMessage("Start");
        return recoil;
    }

    // The open, empty chamber of a break-action shotgun with the hand-loading script awake.
    public static ManualChamberLoad Loader() {
        GameObject go = new GameObject("Chamber");
        FVRFireArmChamber chamber = go.AddComponent<FVRFireArmChamber>();
        chamber.RoundType = FireArmRoundType.a12g_Shotgun;
        // The chamber is left open and empty, ready for a round to be offered.
        chamber.IsAccessible = true;
        chamber.ProxyRound = Child("ProxyRound", go.transform, 0f).transform;
        // This registers the 12-gauge FMJ prefab so that AM.GetRoundSelfPrefab can find it. Any
        // other type or class makes that lookup throw KeyNotFoundException. The dictionary is
        // static, so each call replaces the entry.
        AM.RoundPrefabs[chamber.RoundType] = new Dictionary<FireArmRoundClass, FVRObject> {
            { FireArmRoundClass.FMJ, new FVRObject { Prefab = Round(chamber.RoundType).gameObject } }
        };
        ManualChamberLoad loader = go.AddComponent<ManualChamberLoad>();
        loader.ChamberSeatedPoint = Child("SeatedPoint", go.transform, 0f).transform;
        loader.AudEvent_ShellInStart = Sound("ShellInStart");
        loader.AudEvent_ShellIn = Sound("ShellIn");
        loader.AudEvent_ShellOutStart = Sound("ShellOutStart");
        loader.AudEvent_ShellOut = Sound("ShellOut");
        loader.debug = true;
        loader.SendMessage("Awake");
        return loader;
    }

    // The hand brings a round of that type into the chamber's trigger, 4 cm behind the seated point.
    public static FVRFireArmRound Offer(ManualChamberLoad loader, FVRViveHand hand, FireArmRoundType type) {
        // The round gets held before it is moved, so the hand's CurrentInteractable is the round.
        FVRFireArmRound round = Round(type);
        round.BeginInteraction(hand);
        // With the chamber unrotated at the origin, the hand and the round both land at z = -0.04.
        // Four frames of +0.005 then bring them to -0.02.
        hand.transform.position = round.transform.position = loader.ChamberSeatedPoint.TransformPoint(new Vector3(0f, 0f, -0.04f));
        loader.SendMessage("OnTriggerStay", round.GetComponent<Collider>());
        return round;
    }

    // A single-action revolver whose six chambers hold spent casings, with the hand ejector rod awake.
    public static ManualRevolverEjectorRod Revolver() {
        GameObject go = new GameObject("Revolver");
        SingleActionRevolver revolver = go.AddComponent<SingleActionRevolver>();
        revolver.Cylinder = new SingleActionRevolverCylinder { Chambers = new FVRFireArmChamber[6] };
        for (int i = 0; i < 6; i++) {
            // Every chamber holds a round and is then marked spent, in that order, because
            // SetRound resets IsSpent.
            FVRFireArmChamber chamber = Child("Chamber" + i, go.transform, 0f).AddComponent<FVRFireArmChamber>();
            chamber.Firearm = revolver;
            chamber.ProxyRound = Child("ProxyRound", chamber.transform, 0f).transform;
            chamber.SetRound(Round(FireArmRoundType.a357_Magnum), false);
            chamber.IsSpent = true;
            revolver.Cylinder.Chambers[i] = chamber;
        }
        // With CurChamber 1, PrevChamber is (1 + 6 - 1) % 6 = 0. So chamber 0 is the one
        // EjectPrevCylinder empties, since IsAccessTwoChambersBack is false.
        revolver.CurChamber = 1;
        // The rod and its forward point sit at z 0.06 and the rearward point at 0.02, which gives
        // the rod 4 cm of travel.
        ManualRevolverEjectorRod rod = Child("EjectorRodHandle", go.transform, 0.06f).AddComponent<ManualRevolverEjectorRod>();
        rod.Revolver = revolver;
        rod.EjectorRod = Child("EjectorRod", go.transform, 0.06f).transform;
        rod.Point_Rod_Forward = Child("Point_Rod_Forward", go.transform, 0.06f).transform;
        rod.Point_Rod_Rearward = Child("Point_Rod_Rearward", go.transform, 0.02f).transform;
        rod.AudEvent_RodBack = Sound("RodBack");
        rod.AudEvent_RodForward = Sound("RodForward");
        rod.debug = true;
        rod.SendMessage("Awake");
        return rod;
    }

    // Runs n frames of the script's Update, the hand moving step metres along z before each.
    public static void Frames(Component script, int n, FVRViveHand hand = null, float step = 0f) {
        // The hand moves before each Update, and Input.Pos is copied from its transform so both
        // give the same point. For example, 10 frames at 0.005 move the hand 5 cm.
        for (int i = 0; i < n; i++) {
            if (hand != null) {
                hand.transform.position += new Vector3(0f, 0f, step);
                hand.Input.Pos = hand.transform.position;
            }
            script.SendMessage("Update");
        }
    }

    public static bool CollidersOn(FVRFireArm gun) {
        // This is true when no collider is found.
        return gun.GetComponentsInChildren<Collider>().All(c => c.enabled);
    }

    static string Emptied(SingleActionRevolver revolver) {
        // This lists the indices of the chambers that are not full, for example "0".
        string emptied = string.Join(", ", Enumerable.Range(0, 6).Where(i => !revolver.Cylinder.Chambers[i].IsFull));
        return emptied.Length == 0 ? "none" : emptied;
    }

    static void Main() {
        FVRViveHand hand = Hand();

        HarshRecoilController recoil = Pistol(hand);
        // Marking the chamber spent stands for the shot that the next frame reacts to.
        recoil.weapon.FChambers[0].IsSpent = true;
        Frames(recoil, 1);
        // This captures the colliders' state right after the shot frame, before the recovery
        // frames run.
        bool collidersOn = CollidersOn(recoil.weapon);
        // That makes 24 frames in all, about 0.267 s at the stub's 1/90 s per frame.
        Frames(recoil, 23);
        Console.WriteLine("1. Harsh recoil: velocity " + recoil.weapon.RootRigidbody.velocity + ", still held " + recoil.weapon.IsHeld
            + ", colliders on after the shot " + collidersOn + ", 0.25 s later " + CollidersOn(recoil.weapon));

        ManualChamberLoad loader = Loader();
        FVRFireArmRound round = Offer(loader, hand, FireArmRoundType.a12g_Shotgun);
        // The hand goes from z -0.04 to +0.01, past the seated point.
        Frames(loader, 10, hand, 0.005f);
        Console.WriteLine("2. Manual loading: chamber full " + loader.chamber.IsFull + ", hand holds " + (hand.CurrentInteractable == null ? "nothing" : hand.CurrentInteractable.name)
            + ", loose round destroyed " + round.gameObject.destroyed);

        hand.transform.position = loader.ChamberSeatedPoint.position;
        // The tests show IsInteractable is false while the chamber is empty, so it is checked
        // first.
        if (loader.IsInteractable()) loader.BeginInteraction(hand);
        // Ten frames of -6 mm pull the hand 6 cm behind the seated point.
        Frames(loader, 10, hand, -0.006f);
        Console.WriteLine("3. Manual extraction: chamber full " + loader.chamber.IsFull + ", hand holds " + hand.CurrentInteractable.name
            + " at " + hand.CurrentInteractable.transform.position + ", proxy at " + loader.chamber.ProxyRound.localPosition);

        loader.chamber.SetRound(Round(FireArmRoundType.a12g_Shotgun), false);
        // Turning 90° about x points the chamber's z axis straight down.
        loader.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        // 9 frames are 0.1 s. Together with the next 18 frames that makes 27, about 0.3 s.
        Frames(loader, 9);
        Vector3 proxy = loader.chamber.ProxyRound.localPosition;
        Frames(loader, 18);
        Console.WriteLine("4. Gravity drop, muzzle down: proxy at " + proxy + " after 0.1 s, chamber full " + loader.chamber.IsFull + " after 0.3 s");

        ManualRevolverEjectorRod rod = Revolver();
        rod.BeginInteraction(hand);
        // The hand starts on the forward point, z 0.06. Ten frames of -5 mm take it to 0.01,
        // beyond the rearward stop at 0.02.
        hand.transform.position = rod.Point_Rod_Forward.position;
        Frames(rod, 10, hand, -0.005f);
        Vector3 rodBack = rod.EjectorRod.localPosition;
        rod.EndInteraction(hand);
        // After release, 30 frames (one third of a second) pass with no hand input.
        Frames(rod, 30);
        Console.WriteLine("5. Ejector rod by hand: rod pulled to " + rodBack + ", chambers emptied: " + Emptied(rod.Revolver)
            + ", casing pushed to " + rod.Revolver.Cylinder.Chambers[0].ProxyRound.localPosition + ", rod let go at " + rod.EjectorRod.localPosition);

        rod = Revolver();
        // Here the revolver is held, not the rod. The tests expect one frame with the trigger down
        // to send the rod back to 0.02 and the next to return it to 0.06, emptying no chamber.
        rod.Revolver.BeginInteraction(hand);
        rod.Revolver.m_isStateToggled = true;
        hand.Input.TriggerDown = true;
        Frames(rod, 1);
        hand.Input.TriggerDown = false;
        rodBack = rod.EjectorRod.localPosition;
        Frames(rod, 1);
        Console.WriteLine("6. Ejector rod auto push: rod at " + rodBack + " then " + rod.EjectorRod.localPosition + ", chambers emptied: " + Emptied(rod.Revolver));
    }
}
