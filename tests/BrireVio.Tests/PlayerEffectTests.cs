/*
 * Tests for scripts that act on the local player and the HUD: on-screen messages and slime, helmet
 * condensation, update loops and a stun flash. Before making each script, a test puts in place the
 * game singletons it needs, such as HUDManager, TimeOfDay, SoundManager and a local player,
 * through Make or LocalPlayer. The asserts then read the fields those objects expose or the
 * captured log Output. Run advances time in steps, so update-driven scripts can be counted frame
 * by frame.
 */
using BrireVio.Scripts;
using GameNetcodeStuff;
using UnityEngine;
using Xunit;

namespace BrireVio.Tests;

public class HudMessagesTests : HostTest
{
    [Fact]
    public void ShowsTheStatusEffectTheShipDialogueAndTheSlime()
    {
        // The HUD must exist before the messages are shown; the last test here shows the log
        // output without it.
        Make<HUDManager>();
        // A single dialogue segment, whose speaker and body appear in the log as "Ship: Leave
        // now".
        var messages = Make<KHudMessages>(m => m.customShipMessage = [new DialogueSegment { speakerText = "Ship", bodyText = "Leave now" }]);

        messages.displayStatusEffect();
        messages.displayShipMessage();
        messages.displaySlimeOnFace();

        var output = Output.ToString();
        Assert.Contains("HUD status effect: VISIBILITY LOW!\n\nSteam leak detected in area", output);
        Assert.Contains("Ship dialogue: Ship: Leave now", output);
        Assert.Contains("HUD: slime on the helmet", output);
    }

    [Fact]
    public void SlimeCoversAnotherPlayersFaceButNotTheLocalOne()
    {
        var local = LocalPlayer(default(Vector3), Vector3.forward);
        // Player 1 has two decals with the first one switched off, so the test can see the slime
        // turn it back on.
        var other = Make<PlayerControllerB>(p => { p.playerClientId = 1; p.slimeOnFaceDecals = [new GameObject("Decal0"), new GameObject("Decal1")]; });
        other.slimeOnFaceDecals[0].SetActive(false);
        // The local player sits at index 0 and the other player at 1, matching the ids passed to
        // SlimeOnFaceServerRpc.
        StartOfRound.Instance.allPlayerScripts = [local, other];
        var messages = Make<KHudMessages>(m => m.customSlimeOnFace = 4f);

        // Player 1 gets slimeOnFace set to customSlimeOnFace, 4. Player 0 is the local player, so
        // that call is refused with a log line.
        messages.SlimeOnFaceServerRpc(1);
        messages.SlimeOnFaceServerRpc(0);

        Assert.Equal(4f, other.slimeOnFace);
        Assert.True(other.slimeOnFaceDecals[0].activeSelf);
        Assert.Equal(0f, local.slimeOnFace);
        Assert.Contains("Cannot display slime on face for local player.", Output.ToString());
    }

    [Fact]
    public void WithoutAHudNothingIsShown()
    {
        // No HUDManager is made here, so each display call logs that it cannot show anything.
        var messages = Make<KHudMessages>();

        messages.displayStatusEffect();
        messages.displayShipMessage();
        messages.displaySlimeOnFace();

        Assert.Contains("Cannot display status effect.", Output.ToString());
        Assert.Contains("Cannot display ship message.", Output.ToString());
        Assert.Contains("Cannot display slime on face.", Output.ToString());
    }
}

public class HelmetCondensationTests : HostTest
{
    /// <summary>
    /// Two named materials let the asserts tell by identity which one the HUD holds.
    /// </summary>
    private readonly Material original = new Material { name = "original" };
    private readonly Material custom = new Material { name = "custom" };
    private HUDManager hud;

    private KHelmetCondensation Helmet(Vector3 lookAlong, bool inside = false, Material customMaterial = null)
    {
        // Each call makes a fresh HUD holding the original material and keeps it in the field for
        // the asserts.
        hud = Make<HUDManager>(h => h.helmetCondensationMaterial = original);
        Make<TimeOfDay>(t => t.insideLighting = inside);
        LocalPlayer(default(Vector3), lookAlong);
        // Every helmet starts on enable and asks for the custom material, which may be null.
        return Make<KHelmetCondensation>(c => { c.onEnable = true; c.useCustomMaterial = true; c.customHelmetCondensationMaterial = customMaterial; });
    }

    [Fact]
    public void LookingUpOutdoorsFogsTheHelmetWithTheCustomMaterialUntilDisabled()
    {
        // The look direction (0, 1, 0.5) points mostly up, and the lighting is outdoors by
        // default.
        var helmet = Helmet(new Vector3(0f, 1f, 0.5f), customMaterial: custom);

        Assert.True(hud.increaseHelmetCondensation);
        Assert.Same(custom, hud.helmetCondensationMaterial);

        // Disabling the helmet puts the HUD's original material back.
        helmet.gameObject.SetActive(false);
        Assert.Same(original, hud.helmetCondensationMaterial);
    }

    [Fact]
    public void IndoorsOrLookingAheadTheHelmetStaysClear()
    {
        // The player looks straight up, but the lighting is set to inside.
        Helmet(Vector3.up, inside: true);
        Run(0.1f);
        Assert.False(hud.increaseHelmetCondensation);

        Engine.Reset();
        // Outdoors, but (0, 1, 1.5) points more ahead than up, so the helmet stays clear.
        Helmet(new Vector3(0f, 1f, 1.5f));
        Run(0.1f);
        Assert.False(hud.increaseHelmetCondensation);
    }

    [Fact]
    public void AMissingCustomMaterialKeepsTheDefault()
    {
        // The player looks straight up outdoors, with no custom material given.
        Helmet(Vector3.up);

        Assert.Same(original, hud.helmetCondensationMaterial);
        Assert.Contains("Custom material is not set, using default.", Output.ToString());
    }
}

public class RunOnUpdateTests : HostTest
{
    /// <summary>
    /// Each Run step advances a quarter second, so one second is four frames.
    /// </summary>
    private const float Frame = 0.25f;
    private readonly Counter runs = new Counter();

    /// <summary>
    /// Every runner feeds the shared runs counter, so totals add up across runners.
    /// </summary>
    private KRunOnUpdate Runner(float frequency, bool enabled = true) =>
        Make<KRunOnUpdate>(r => { r.onEnable = enabled; r.updateFrequency = frequency; r.onUpdate = Counted(runs); });

    [Fact]
    public void RunsEveryFrameOrEveryNSeconds()
    {
        // A negative frequency runs every frame, giving four runs in one second.
        Runner(-1f);
        Run(1f, Frame);
        Assert.Equal(4, runs.Calls);

        Runner(0.5f);
        Run(1f, Frame);
        // The first runner adds four more runs and the half-second runner adds two, for ten.
        Assert.Equal(8 + 2, runs.Calls);
    }

    [Fact]
    public void ADurationStartsAtOnceAndRestartsTheInterval()
    {
        var everyFrame = Runner(-1f);
        // Exactly one run has happened after both calls, and no frame has been advanced.
        everyFrame.StartDuration(1f);
        everyFrame.StartDuration(0f);
        Assert.Equal(1, runs.Calls);
        // Turned off so it adds no runs to the rest of the test.
        everyFrame.onEnable = false;

        var everySecond = Runner(1f);
        Run(0.75f, Frame);
        runs.Calls = 0;
        // At 0.75 seconds the one-second interval had not yet elapsed. The restart means another
        // 0.75 seconds, 1.5 since creation, still gives no run.
        everySecond.StartDuration(2f);
        Run(0.75f, Frame);
        Assert.Equal(0, runs.Calls);
    }

    [Fact]
    public void UpdateOnEnableRunsOnlyWhenEnabled()
    {
        Runner(-1f).UpdateOnEnable();
        Assert.Equal(1, runs.Calls);

        // The disabled runner logs a skip and never runs, while the first runner adds two runs in
        // half a second, for three.
        Runner(-1f, enabled: false).UpdateOnEnable();
        Run(0.5f, Frame);
        Assert.Equal(1 + 2, runs.Calls);
        Assert.Contains("The script is disabled or there's no action to execute, skipping.", Output.ToString());
    }

    [Fact]
    public void ARunForADurationStopsWhenItEnds()
    {
        var runner = Runner(-1f);
        runner.runForDuration = true;
        runner.durationSeconds = 0.5f;
        // With runForDuration set, nothing runs before the duration is started.
        Run(0.5f, Frame);
        Assert.Equal(0, runs.Calls);

        // Starting the duration runs once at once, then every frame for the half-second duration:
        // two more runs, and none for the rest of the second.
        runner.UpdateOnEnable();
        Run(1f, Frame);
        Assert.Equal(1 + 2, runs.Calls);
    }
}

public class StunExplosionTests : HostTest
{
    /// <summary>
    /// Bit 8 of the layer mask, matching the wall's layer 8 below.
    /// </summary>
    private const int Cover = 1 << 8;
    private HUDManager hud;
    private SoundManager sound;

    private PlayerControllerB Scene(Vector3 playerAt, Vector3 lookAlong)
    {
        hud = Make<HUDManager>();
        sound = Make<SoundManager>();
        var player = LocalPlayer(playerAt, lookAlong);
        StartOfRound.Instance.collidersAndRoomMaskAndDefault = Cover;
        return player;
    }

    /// <summary>
    /// Every blast object is named Flash; setup can change its fields.
    /// </summary>
    private static KStunExplosion Blast(System.Action<KStunExplosion> setup = null) => Make<KStunExplosion>(setup, "Flash");

    private static void Enemy(Vector3 position)
    {
        // Each enemy faces the origin, and its hitbox is on layer 19 with a collider.
        var enemy = Make<EnemyAI>(null, "Enemy", position);
        enemy.transform.forward = default(Vector3) - position;
        var hitbox = Make<EnemyAICollisionDetect>(h => h.mainScript = enemy, "EnemyHitbox", position);
        hitbox.gameObject.layer = 19;
        hitbox.gameObject.AddComponent<Collider>();
    }

    [Fact]
    public void FlashesTheLocalPlayerAndStunsEnemiesInRange()
    {
        // The player stands 5 units out on the z axis, facing back towards the origin.
        Scene(new Vector3(0f, 0f, 5f), new Vector3(0f, -0.3f, -1f));
        Enemy(new Vector3(3f, 0f, 0f));
        // One enemy is 3 units from the origin and one is 30; only one stun line is expected, from
        // the near enemy.
        Enemy(new Vector3(30f, 0f, 0f));

        Blast().StunFlash();

        Assert.Equal(1f, hud.flashFilter);
        Assert.Equal(1f, sound.earsRingingTimer);
        // Exactly one log line reports a 7.5-second stun.
        Assert.Single(Output.ToString().Split('\n'), l => l.Contains("stunned for 7.5 s"));
    }

    [Fact]
    public void CoverSightAndTheTwoUnitRuleSetTheSeverity()
    {
        // The player is 7 units away facing the blast, with the wall in between, and the filter is
        // 1/13.
        Scene(new Vector3(0f, 0f, 7f), new Vector3(0f, 0f, -1f));
        var wall = Make<Collider>(c => c.radius = 1f, "Wall", new Vector3(0f, 1f, 3.5f));
        wall.gameObject.layer = 8;
        Blast().StunFlash();
        Assert.Equal(1f / 13f, hud.flashFilter, 4);

        wall.gameObject.SetActive(false);
        // The wall is gone but the camera faces away, and the filter is 1/3.
        GameNetworkManager.Instance.localPlayerController.gameplayCamera.transform.forward = new Vector3(0f, 0f, 1f);
        Blast().StunFlash();
        Assert.Equal(1f / 3f, hud.flashFilter, 4);

        // At 1.5 units, within two units, the flash is full even facing away and with a rolloff of
        // 10.
        GameNetworkManager.Instance.localPlayerController.transform.position = new Vector3(0f, 0f, 1.5f);
        Blast(b => b.flashSeverityDistanceRolloff = 10f).StunFlash();
        Assert.Equal(1f, hud.flashFilter);
    }

    [Fact]
    public void ASpectatorFeelsTheFlashWhereTheWatchedPlayerStands()
    {
        // The dead local player is 500 units away but watches a player 3.5 units from the origin,
        // whose camera faces it.
        var local = Scene(new Vector3(0f, 0f, 500f), new Vector3(0f, 0f, 1f));
        local.isPlayerDead = true;
        local.spectatedPlayerScript = Make<PlayerControllerB>(null, "Watched", new Vector3(0f, 0f, 3.5f));
        local.spectatedPlayerScript.gameplayCamera = Make<Camera>(null, "WatchedCamera", new Vector3(0f, 1.5f, 3.5f));
        local.spectatedPlayerScript.gameplayCamera.transform.forward = new Vector3(0f, 0f, -1f);

        Blast().StunFlash();

        Assert.Equal(1f, hud.flashFilter);
    }

    [Fact]
    public void NoStunTimeOrNoAudioLeavesEnemiesAndEarsAlone()
    {
        Scene(new Vector3(0f, 0f, 5f), new Vector3(0f, 0f, -1f));
        Enemy(new Vector3(3f, 0f, 0f));

        // With no stun time and no audio, the flash at the origin still fills the filter, but the
        // ears stay at 0 and no stun is logged.
        Blast(b => { b.enemyStunTime = 0f; b.affectAudio = false; }).StunFlash(new Vector3(0f, 0f, 0f));

        Assert.Equal(1f, hud.flashFilter);
        Assert.Equal(0f, sound.earsRingingTimer);
        Assert.DoesNotContain("stunned", Output.ToString());
    }
}
