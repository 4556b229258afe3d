/*
 * Tests the lights component and the log unlocker. The lights component flickers the lights, cuts
 * the power permanently or through the Appy event, and restores it. It can also spawn RadMech
 * enemies at outside AI nodes and raise JLL's apparatus event. The log unlocker unlocks a
 * LethalLevelLoader level's story log and an enemy's bestiary entry. Results come from
 * RoundManager fields, counted events, spawned objects and printed lines.
 */
using System.Linq;
using System.Text.RegularExpressions;
using BrireVio.Scripts;
using JLL.Components;
using LethalLevelLoader;
using UnityEngine;
using Xunit;

namespace BrireVio.Tests;

public class LightsEventTests : HostTest
{
    private readonly Counter after = new Counter();
    private readonly Counter apparatus = new Counter();

    /// <summary>
    /// A single outside AI node at (10, 0, 5); spawned enemies are recognised by their x of 10.
    /// </summary>
    private static RoundManager Round() => Make<RoundManager>(r => r.outsideAINodes = [new GameObject("AINode") { transform = { position = new Vector3(10f, 0f, 5f) } }]);

    private KLightsEvent Lights(System.Action<KLightsEvent> setup = null) => Make<KLightsEvent>(l =>
    {
        l.afterLightEvents = Counted(after);
        // The field is not public, so it is set through SetPrivate.
        SetPrivate(l, "triggerAfterLightEvents", true);
        setup?.Invoke(l);
    });

    /// <summary>
    /// Counts RadMech objects at the node's x; the nests carry their default Make names and are not
    /// counted.
    /// </summary>
    private static int OldBirds => Engine.Objects.Count(o => o.name == "RadMech" && o.transform.position.x == 10f);

    /// <summary>
    /// Two RadMech nests and one Baboon nest. The expected count of 2 means one RadMech per RadMech
    /// nest and nothing for the Baboon.
    /// </summary>
    private void Nests()
    {
        var radMech = new EnemyType { enemyName = "RadMech" };
        Make<EnemyAINestSpawnObject>(n => n.enemyType = radMech);
        Make<EnemyAINestSpawnObject>(n => n.enemyType = radMech);
        Make<EnemyAINestSpawnObject>(n => n.enemyType = new EnemyType { enemyName = "Baboon" });
        Make<JLevelEventTriggers>(j => j.apparatusEvent.AddListener(() => apparatus.Calls++));
    }

    [Fact]
    public void FlickerPowerOffAndPowerBackOn()
    {
        var round = Round();
        var lights = Lights();

        lights.TriggerFlickerLights();
        lights.TriggerPermanentPowerOffEvent();
        // The flicker's afterLightEvents fires within 2 s while the power is not yet permanently
        // off. The power-off lands between 2 and 3 s and raises afterLightEvents a second time.
        Run(2f);
        Assert.False(round.powerOffPermanently);
        Assert.Equal(1, after.Calls);
        Run(1f);
        Assert.True(round.powerOffPermanently);
        Assert.Equal(2, after.Calls);

        lights.TriggerAppyEvent();
        // The Appy event is refused while the power is already permanently off.
        Assert.Contains("Permanent Power Off is already active. Skipping Appy Event trigger.", Output.ToString());

        lights.TriggerPowerBackOn();
        Assert.False(round.powerOffPermanently);
        // Only printed lines starting with "[" and a digit are kept, and the text after the first
        // "]" is compared in order.
        Assert.Equal(new[] { "Lights flicker", "Lights flicker", "Power switched off", "Power switched on" },
            Output.ToString().Split('\n').Where(l => Regex.IsMatch(l, @"^\[\d")).Select(l => l.Substring(l.IndexOf(']') + 1).Trim()));
    }

    [Fact]
    public void OldBirdsWakeWhenTheObjectIsEnabled()
    {
        StartHost();
        Round();
        Nests();

        // Enabling the object alone spawns the birds, with no frame run.
        Lights(l => l.awakeOldbirdsIfEnabled = true);

        Assert.Equal(2, OldBirds);
    }

    [Fact]
    public void TheAppyEventCutsThePowerWarnsWakesOldBirdsAndRaisesJllsEvent()
    {
        StartHost();
        Make<HUDManager>();
        var round = Round();
        Nests();
        var lights = Lights(l => SetPrivate(l, "triggerJLLAppyEvent", true));

        lights.TriggerAppyEvent();
        // 4.5 s covers the whole sequence: power off, the HUD radiation warning, two spawned birds
        // and one apparatus event.
        Run(4.5f);

        Assert.True(round.powerOffPermanently);
        Assert.Contains("HUD: radiation warning", Output.ToString());
        Assert.Equal(2, OldBirds);
        Assert.Equal(1, apparatus.Calls);
    }

    [Fact]
    public void APermanentPowerOffCanWakeOldBirdsAndRaiseJllsEvent()
    {
        StartHost();
        Round();
        Nests();
        // With both private flags set, a plain permanent power-off also spawns birds and raises
        // JLL's event.
        var lights = Lights(l => { SetPrivate(l, "triggerJLLAppyEvent", true); SetPrivate(l, "permanentPowerOffActivatesOldbirds", true); });

        lights.TriggerPermanentPowerOffEvent();
        Run(3f);

        Assert.Equal(2, OldBirds);
        Assert.Equal(1, apparatus.Calls);
    }

    [Fact]
    public void TheChosenEventRunsOnEnable()
    {
        Round();

        // triggerOnEnable runs the chosen LightEvent during Make's activation, so no frames are
        // needed.
        Lights(l => { SetPrivate(l, "triggerOnEnable", true); SetPrivate(l, "LightEvent", KLightsEvent.OnEnableTrigger.FlickerLights); });

        Assert.Contains("Lights flicker", Output.ToString());
        Assert.Equal(1, after.Calls);
    }

    [Fact]
    public void WithoutARoundManagerNothingRuns()
    {
        // No RoundManager exists, so the call only logs an error and afterLightEvents is never
        // raised.
        Lights().TriggerFlickerLights();

        Assert.Contains("RoundManager.Instance is null. Cannot trigger Flicker Lights.", Output.ToString());
        Assert.Equal(0, after.Calls);
    }
}

public class LogUnlockerTests : HostTest
{
    /// <summary>
    /// Two story logs share ID 1 in different scenes. The level "Moon" uses MoonScene, so its log
    /// resolves to 42 rather than 99. "Bug" is registered with enemy ID 7.
    /// </summary>
    public LogUnlockerTests()
    {
        Make<HUDManager>();
        var mod = new ExtendedMod();
        mod.ExtendedStoryLogs.Add(new ExtendedStoryLog { sceneName = "Other", storyLogID = 1, newStoryLogID = 99 });
        mod.ExtendedStoryLogs.Add(new ExtendedStoryLog { sceneName = "MoonScene", storyLogID = 1, newStoryLogID = 42 });
        PatchedContent.ExtendedLevels.Add(new ExtendedLevel { NumberlessPlanetName = "Moon", ExtendedMod = mod, SelectableLevel = new SelectableLevel { sceneName = "MoonScene" } });
        PatchedContent.ExtendedEnemyTypes.Add(new ExtendedEnemyType { EnemyType = new EnemyType { enemyName = "Bug" }, EnemyID = 7 });
    }

    private static KLogUnlocker Unlocker(string level, string enemy, int logID = 1) => Make<KLogUnlocker>(u =>
    {
        u.levelName = level;
        u.logID = logID;
        u.EnableBestiaryEntryUnlocker = true;
        u.enemyName = enemy;
    });

    [Fact]
    public void UnlocksTheLevelsStoryLogAndTheEnemysBestiaryEntry()
    {
        var unlocker = Unlocker("Moon", "Bug");

        unlocker.UnlockStoryLog();
        unlocker.UnlockBestiaryEntry();

        Assert.Contains("Story log 42 unlocked", Output.ToString());
        Assert.Contains("Bestiary entry 7 scanned", Output.ToString());
    }

    [Fact]
    public void AnUnknownLevelOrEnemyIsReportedAndUnlocksNothing()
    {
        // The level is looked up when the unlocker is made, so the error appears without any call.
        Unlocker("Nowhere", "Bug");
        Assert.Contains("KLogUnlocker: Level 'Nowhere' not found or missing.", Output.ToString());

        // An unknown enemy logs both the lookup failure and the invalid-name message, and nothing
        // is scanned.
        Unlocker("Moon", "Ghost").UnlockBestiaryEntry();
        Assert.Contains("KLogUnlocker: Enemy 'Ghost' not found or missing.", Output.ToString());
        Assert.Contains("KLogUnlocker: Enemy name is not set or invalid. (Ghost)", Output.ToString());
        Assert.DoesNotContain("scanned", Output.ToString());
    }

    [Fact]
    public void ALogIdOfZeroIsRefused()
    {
        Unlocker("Moon", "Bug", logID: 0).UnlockStoryLog();

        Assert.Contains("KLogUnlocker: Log ID is not set or invalid.", Output.ToString());
        Assert.DoesNotContain("unlocked", Output.ToString());
    }
}
