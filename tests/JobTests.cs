/*
 * Each test builds a scene with Program's helpers and drives Update through Program.Frames, where
 * each frame is 1/90 s. It then asserts on the state the stubs keep: rigidbody velocity, collider
 * flags, chamber IsFull, proxy localPosition and the hand's CurrentInteractable. Every test
 * creates its own hand and objects. AM.RoundPrefabs is static and shared, and each call to Loader
 * overwrites its 12-gauge entry. Positions are checked to four decimals because frame steps add up
 * in floats.
 */
using System.Linq;
using FistVR;
using UnityEngine;
using Xunit;

// The six jobs of the mod, each run as the game's part (example/) runs it, then the branches they rest on.
public class JobTests {
    /// <summary>
    /// The alt grip is set before the shot frame, and the chamber is marked spent after Pistol
    /// because SetRound had cleared IsSpent.
    /// </summary>
    static HarshRecoilController FiredPistol(FVRInteractiveObject altGrip) {
        HarshRecoilController recoil = Program.Pistol(Program.Hand());
        recoil.weapon.AltGrip = altGrip;
        recoil.weapon.FChambers[0].IsSpent = true;
        Program.Frames(recoil, 1);
        return recoil;
    }

    [Fact]
    public void HarshRecoil_OneHandedShotKnocksThePistolOutOfTheHand() {
        HarshRecoilController recoil = FiredPistol(null);

        Assert.False(recoil.weapon.IsHeld);
        Assert.DoesNotContain(recoil.weapon.GetComponentsInChildren<Collider>(), c => c.enabled);
        Vector3 velocity = recoil.weapon.RootRigidbody.velocity;
        // Only ranges are checked: the pistol must fly backward along -z and upward.
        Assert.InRange(velocity.z, -7.5f, -4.5f);
        Assert.InRange(velocity.y, 2.5f, 5.5f);
    }

    [Fact]
    public void HarshRecoil_TwoHandsKeepThePistolAndCollidersComeBackAfterAQuarterSecond() {
        HarshRecoilController twoHanded = FiredPistol(new GameObject("AltGrip").AddComponent<FVRInteractiveObject>());
        Assert.True(twoHanded.weapon.IsHeld);
        Assert.True(Program.CollidersOn(twoHanded.weapon));
        // With a second hand on the alt grip, no backward velocity is added.
        Assert.Equal(0f, twoHanded.weapon.RootRigidbody.velocity.z);

        HarshRecoilController oneHanded = FiredPistol(null);
        // 1 + 22 = 23 frames is about 0.256 s. The check still expects the colliders off at that
        // point and back on one frame later, at 24 frames.
        Program.Frames(oneHanded, 22);
        Assert.False(Program.CollidersOn(oneHanded.weapon));
        Program.Frames(oneHanded, 1);
        Assert.True(Program.CollidersOn(oneHanded.weapon));
    }

    [Fact]
    public void ManualLoading_RoundPushedInSeats() {
        FVRViveHand hand = Program.Hand();
        ManualChamberLoad loader = Program.Loader();
        FVRFireArmRound round = Program.Offer(loader, hand, FireArmRoundType.a12g_Shotgun);
        Program.Frames(loader, 4, hand, 0.005f);
        // The round follows the hand, which moved from -0.04 by 4 × 0.005 to -0.02, and it is not
        // yet seated.
        Assert.Equal(-0.02, round.transform.position.z, 4);
        Assert.False(loader.chamber.IsFull);

        Program.Frames(loader, 6, hand, 0.005f);
        Assert.True(loader.chamber.IsFull);
        Assert.Same(round, loader.chamber.GetRound());
        Assert.True(round.gameObject.destroyed);
        Assert.Null(hand.CurrentInteractable);
    }

    [Fact]
    public void ManualLoading_IgnoresAnotherTypeAndStopsWhenPulledOut() {
        FVRViveHand hand = Program.Hand();
        ManualChamberLoad loader = Program.Loader();
        // A 9 mm round in a 12-gauge chamber must never seat, however far it is pushed.
        Program.Offer(loader, hand, FireArmRoundType.a9_19_Parabellum);
        Program.Frames(loader, 10, hand, 0.005f);
        Assert.False(loader.chamber.IsFull);

        FVRFireArmRound round = Program.Offer(loader, hand, FireArmRoundType.a12g_Shotgun);
        // The hand first pulls back 1.5 cm. Then, pushed 10 cm forward, the round must stay in the
        // hand and the chamber stays empty.
        Program.Frames(loader, 3, hand, -0.005f);
        Program.Frames(loader, 10, hand, 0.01f);
        Assert.False(loader.chamber.IsFull);
        Assert.True(round.IsHeld);
    }

    // A chamber with a round in it, turned pitch degrees about x: 90 points it down.
    static ManualChamberLoad FullLoader(float pitch) {
        ManualChamberLoad loader = Program.Loader();
        loader.chamber.SetRound(Program.Round(FireArmRoundType.a12g_Shotgun), false);
        loader.transform.rotation = Quaternion.Euler(pitch, 0f, 0f);
        return loader;
    }

    [Fact]
    public void ManualExtraction_RoundPulledBackComesOutInTheHand() {
        FVRViveHand hand = Program.Hand();
        // An empty chamber cannot be grabbed.
        Assert.False(Program.Loader().IsInteractable());
        ManualChamberLoad loader = FullLoader(0f);
        Assert.True(loader.IsInteractable());

        loader.BeginInteraction(hand);
        Program.Frames(loader, 3, hand, -0.006f);
        // The proxy follows the hand: 3 × -0.006 = -0.018.
        Assert.Equal(-0.018, loader.chamber.ProxyRound.localPosition.z, 4);
        Program.Frames(loader, 6, hand, -0.006f);

        Assert.False(loader.chamber.IsFull);
        FVRFireArmRound held = Assert.IsType<FVRFireArmRound>(hand.CurrentInteractable);
        Assert.Same(hand, held.m_hand);
        Assert.Equal(FireArmRoundType.a12g_Shotgun, held.RoundType);
        Assert.False(loader.IsHeld);

        loader = FullLoader(0f);
        loader.BeginInteraction(hand);
        Program.Frames(loader, 3, hand, -0.006f);
        // Letting go part way must return the proxy to 0 and keep the round chambered.
        loader.EndInteraction(hand);
        Program.Frames(loader, 1);
        Assert.True(loader.chamber.IsFull);
        Assert.Equal(0f, loader.chamber.ProxyRound.localPosition.z);
    }

    [Fact]
    public void GravityDrop_RoundSlidesOutOfAChamberPointingDown() {
        ManualChamberLoad loader = FullLoader(90f);
        // Muzzle down, the round must stay through 22 frames (about 0.244 s) and fall out on the
        // 23rd.
        Program.Frames(loader, 22);
        Assert.True(loader.chamber.IsFull);
        Program.Frames(loader, 1);
        Assert.False(loader.chamber.IsFull);
    }

    [Fact]
    public void GravityDrop_TurnedBackUpTheRoundSlidesBackIn() {
        ManualChamberLoad loader = FullLoader(90f);
        Program.Frames(loader, 9);
        // After 9 frames the proxy has slid 2 cm out. The chamber is then turned upright for 90
        // frames (1 s).
        Assert.Equal(-0.02, loader.chamber.ProxyRound.localPosition.z, 4);

        loader.transform.rotation = Quaternion.Euler(-90f, 0f, 0f);
        Program.Frames(loader, 90);
        Assert.True(loader.chamber.IsFull);
        Assert.Equal(0f, loader.chamber.ProxyRound.localPosition.z);
    }

    [Fact]
    public void EjectorRod_PulledBackEjectsThePreviousChamberOnceAndSpringsForward() {
        FVRViveHand hand = Program.Hand();
        ManualRevolverEjectorRod rod = Program.Revolver();
        FVRFireArmChamber[] chambers = rod.Revolver.Cylinder.Chambers;
        rod.BeginInteraction(hand);
        hand.transform.position = rod.Point_Rod_Forward.position;
        Program.Frames(rod, 4, hand, -0.005f);
        // The hand went from 0.06 to 0.04 and the rod followed it. Chamber 0's casing is expected
        // to have moved -0.0125 by then.
        Assert.Equal(0.04, rod.EjectorRod.localPosition.z, 4);
        Assert.Equal(-0.0125, chambers[0].ProxyRound.localPosition.z, 4);

        Program.Frames(rod, 6, hand, -0.005f);
        Assert.Equal(0.02, rod.EjectorRod.localPosition.z, 4);
        // Only chamber 0, the previous one from CurChamber 1, is emptied.
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Enumerable.Range(0, 6).Where(i => chambers[i].IsFull));
        // Refilling chamber 0 and holding the rod back for 5 more frames must not eject it again.
        chambers[0].SetRound(Program.Round(FireArmRoundType.a357_Magnum), false);
        Program.Frames(rod, 5);
        Assert.True(chambers[0].IsFull);

        rod.EndInteraction(hand);
        Program.Frames(rod, 30);
        // Released, the rod must be back at its forward point, 0.06.
        Assert.Equal(0.06, rod.EjectorRod.localPosition.z, 4);
    }

    [Fact]
    public void EjectorRod_TriggerPullRunsTheRodBackAndForwardWithoutEjecting() {
        FVRViveHand hand = Program.Hand();
        ManualRevolverEjectorRod rod = Program.Revolver();
        rod.Revolver.BeginInteraction(hand);
        rod.Revolver.m_isStateToggled = true;
        hand.Input.TriggerDown = true;
        Program.Frames(rod, 1);
        hand.Input.TriggerDown = false;
        Assert.Equal(0.02, rod.EjectorRod.localPosition.z, 4);

        Program.Frames(rod, 1);
        Assert.Equal(0.06, rod.EjectorRod.localPosition.z, 4);
        Assert.True(rod.Revolver.Cylinder.Chambers.All(c => c.IsFull));
    }
}
