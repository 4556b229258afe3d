/*
 * Covers two components. One removes or hides an item unless a listed BepInEx plugin is loaded.
 * The other is a countdown that writes whole seconds to a TextMeshPro label and raises UnityEvents
 * for checkpoints, added time and the finish. Event calls are counted by Counter objects wired
 * through Counted.
 */
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BrireVio.KenjisMoons;
using BrireVio.Scripts;
using TMPro;
using UnityEngine;
using Xunit;

namespace BrireVio.Tests;

public class ProgressionItemCompatTests : HostTest
{
    private static KMProgressionItemCompat Item(bool destroy) =>
        Make<KMProgressionItemCompat>(c => { c.progressionMods = ["", "Some.Progression.Mod"]; c.destroy = destroy; });

    [Fact]
    public void WithoutAnyListedModTheItemIsRemoved()
    {
        var item = Item(destroy: true);

        Run(0.02f);

        Assert.False(Alive(item));
    }

    [Fact]
    public void AListedModLoadedUnderAnyCaseKeepsTheItem()
    {
        // The GUID is registered in different casing from the list entry, so the match must ignore
        // case. HostTest clears PluginInfos first, so this is the only loaded plugin.
        Chainloader.PluginInfos["some.progression.MOD"] = new PluginInfo { Metadata = new BepInPlugin("some.progression.MOD", "Mod", "1.0.0") };
        var item = Item(destroy: true);

        Run(0.02f);

        Assert.True(Alive(item));
        Assert.True(item.gameObject.activeSelf);
    }

    [Fact]
    public void WithoutDestroyTheItemIsOnlyHidden()
    {
        var item = Item(destroy: false);

        Run(0.02f);

        Assert.True(Alive(item));
        // With destroy off, the object survives but is deactivated.
        Assert.False(item.gameObject.activeSelf);
    }
}

public class CountdownTimerTests : HostTest
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own label and zeroed counters.
    /// </summary>
    private readonly TextMeshProUGUI label = Make<TextMeshProUGUI>();
    private readonly Counter finished = new Counter();
    private readonly Counter checkpoint = new Counter();
    private readonly Counter added = new Counter();

    private KCountdownTimer Timer(System.Action<KCountdownTimer> setup = null) => Make<KCountdownTimer>(t =>
    {
        t.countdownAmount = 2f;
        t.countdownTextMeshPro = label;
        t.onCountdownFinished = Counted(finished);
        t.onTimeAdded = Counted(added);
        t.enableCheckpoints = true;
        t.checkpoints = [new CountdownCheckpoint { checkpointTime = 1f, onCheckpointReached = Counted(checkpoint) }];
        setup?.Invoke(t);
    });

    /// <summary>
    /// Reads the number from text such as "30 sec."; int.Parse would throw on a fraction, so this
    /// also checks that whole seconds are shown.
    /// </summary>
    private int Shown => int.Parse(label.text.Replace(" sec.", ""));

    [Fact]
    public void CountsDownOnTheLabelFiresTheCheckpointAndFinishesOnce()
    {
        Timer();

        // After 0.5 s, 1.5 s remain and the label shows 2, so remaining time is rounded up. At 1.2
        // s elapsed, 0.8 s remain, shown as 1, and the 1 s checkpoint has been crossed.
        Run(0.5f);
        Assert.Equal("2 sec.", label.text);
        Assert.Equal(0, checkpoint.Calls);

        Run(0.7f);
        Assert.Equal("1 sec.", label.text);
        Assert.Equal(1, checkpoint.Calls);

        Run(2f);
        Assert.Equal("0 sec.", label.text);
        Assert.Equal(1, checkpoint.Calls);
        Assert.Equal(1, finished.Calls);
    }

    [Fact]
    public void AddedTimeDelaysTheEndAndCheckpointsReArmOnRestart()
    {
        var timer = Timer();
        Run(1.5f);

        // At this point 0.5 s remained, and adding 2 gives 2.5. So 1 s later the timer still runs,
        // and it ends within the next 1.6 s. The fired checkpoint does not fire again when time
        // falls past 1 s a second time; only StartCountdown re-arms it, giving 2 calls.
        timer.AddTime(2f);
        Run(1f);
        Assert.Equal(1, added.Calls);
        Assert.Equal(0, finished.Calls);
        Run(1.6f);
        Assert.Equal(1, finished.Calls);

        timer.StartCountdown();
        Run(2.5f);
        Assert.Equal(2, checkpoint.Calls);
        Assert.Equal(2, finished.Calls);
    }

    [Fact]
    public void AddTimeIsRefusedWhileDisabledWhenNotRunningOrForNoTime()
    {
        var timer = Timer();
        timer.DisableTimeAddition();
        timer.AddTime(5f);
        timer.EnableTimeAddition();
        // Zero seconds are refused even while addition is enabled.
        timer.AddTime(0f);
        Assert.Equal(0, added.Calls);
        timer.AddTime(5f);
        Assert.Equal(1, added.Calls);

        // This timer never started because countdownOnEnable is off, so adding time is refused.
        // The counter is shared with the first timer, so it stays at 1.
        var idle = Timer(t => t.countdownOnEnable = false);
        idle.AddTime(5f);
        Assert.Equal(1, added.Calls);
    }

    [Fact]
    public void ARandomDurationIsAWholeNumberWithinItsBounds()
    {
        Timer(t => { t.enableRandomCountdown = true; t.randomCountdownMin = 10f; t.randomCountdownMax = 20f; });

        Run(0.02f);

        Assert.InRange(Shown, 10, 20);
    }

    [Theory]
    [InlineData(KCountdownTimer.randomizeCountdownOptions.OnAwake, 30, 30)]
    [InlineData(KCountdownTimer.randomizeCountdownOptions.OnEnable, 40, 40)]
    [InlineData(KCountdownTimer.randomizeCountdownOptions.Always, 40, 50)]
    public void EachRandomModeRollsAtItsOwnTime(KCountdownTimer.randomizeCountdownOptions mode, int afterReEnable, int afterRestart)
    {
        // The roll is fixed at 30 before first activation, then the bounds change to 40 before
        // re-enabling and 50 before restarting. OnAwake keeps 30, OnEnable rolls again only on
        // re-enable, and Always rolls on both. After 0.02 s, 29.98 remain and show as 30.
        var timer = Timer(t => { t.enableRandomCountdown = true; t.randomizeCoundownMode = mode; t.randomCountdownMin = t.randomCountdownMax = 30f; });
        timer.gameObject.SetActive(false);
        timer.randomCountdownMin = timer.randomCountdownMax = 40f;
        timer.gameObject.SetActive(true);
        Run(0.02f);
        Assert.Equal(afterReEnable, Shown);

        timer.randomCountdownMin = timer.randomCountdownMax = 50f;
        timer.StartCountdown();
        Run(0.02f);
        Assert.Equal(afterRestart, Shown);
    }

    [Theory]
    [InlineData(true, 0)]
    [InlineData(false, 1)]
    public void ClearingOnDisableStopsTheRunWhileKeepingItResumesIt(bool clear, int finishedAfterReEnable)
    {
        var timer = Timer(t => t.clearCountdownOnDisable = clear);
        Run(0.5f);

        // Turning countdownOnEnable off stops re-enabling from starting a new run. Any finish must
        // come from the run interrupted with 1.5 s left, and it only happens if disabling kept
        // that run.
        timer.countdownOnEnable = false;
        timer.gameObject.SetActive(false);
        timer.gameObject.SetActive(true);
        Run(2f);

        Assert.Equal(finishedAfterReEnable, finished.Calls);
    }
}
