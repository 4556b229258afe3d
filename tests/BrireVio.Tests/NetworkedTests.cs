/*
 * Tests for three networked script families: event counters, signal senders and receivers, and
 * trigger cooldowns and disablers. Each test builds components through Make, with callbacks wired
 * to Counter instances. It then drives them by direct calls and asserts how often the callbacks
 * fired or what state the trigger is in. Most tests call StartHost first. The tests without it
 * check what happens when no network is listening.
 */
using BrireVio.Scripts;
using Xunit;

namespace BrireVio.Tests;

public class EventCounterTests : HostTest
{
    /// <summary>
    /// Every counter a test makes shares this field, so a second counter's calls add to the first
    /// counter's totals.
    /// </summary>
    private readonly Counter progress = new Counter();
    private readonly Counter reached = new Counter();

    /// <summary>
    /// Every counter needs three calls to reach its goal unless setup changes numberOfCalls; setup
    /// runs after these defaults, so it can override them.
    /// </summary>
    private KEventCounter EventCounter(System.Action<KEventCounter> setup = null) => Make<KEventCounter>(c =>
    {
        c.numberOfCalls = 3;
        c.onCountProgress = Counted(progress);
        c.onCallCountReached = Counted(reached);
        setup?.Invoke(c);
    });

    private static void Count(KEventCounter counter, int times)
    {
        for (var i = 0; i < times; i++)
        {
            counter.Count();
        }
    }

    [Fact]
    public void CountsUpToTheRequiredCallsThenFiresOnce()
    {
        StartHost();
        var counter = EventCounter();

        // Calls one and two fire progress and the third fires reached. With onlyInvokeOnce left as
        // Make sets it, the fourth and fifth fire nothing.
        Count(counter, 5);

        Assert.Equal((2, 1), (progress.Calls, reached.Calls));
    }

    [Fact]
    public void ResetStartsANewRoundAndWithoutItEveryLaterCallFires()
    {
        StartHost();
        // With reset, six calls make two rounds of three, each giving two progress calls and one
        // reached call, for (4, 2).
        Count(EventCounter(c => { c.onlyInvokeOnce = false; c.ResetOnCountReached = true; }), 6);
        Assert.Equal((4, 2), (progress.Calls, reached.Calls));

        // Without reset, calls one and two add progress and calls three and four each fire
        // reached, so both totals grow by 2, to (6, 4).
        Count(EventCounter(c => c.onlyInvokeOnce = false), 4);
        Assert.Equal((6, 4), (progress.Calls, reached.Calls));
    }

    [Fact]
    public void WithNoListeningNetworkTheCountStaysAtZero()
    {
        // With no StartHost, both calls fire progress but neither one reaches a goal of one.
        Count(EventCounter(c => c.numberOfCalls = 1), 2);

        Assert.Equal((2, 0), (progress.Calls, reached.Calls));
    }
}

public class SignalTests : HostTest
{
    private readonly Counter received = new Counter();
    private readonly Counter sent = new Counter();

    /// <summary>
    /// Every signal test starts the host, so receivers and senders always run with a listening
    /// network.
    /// </summary>
    public SignalTests() => StartHost();

    /// <summary>
    /// Receivers feed the shared received counter unless another counter is passed, which lets a
    /// test tell which receiver fired.
    /// </summary>
    private KSignalCallReceiver Receiver(int id, System.Action<KSignalCallReceiver> setup = null, Counter counter = null) =>
        Make<KSignalCallReceiver>(r => { r.signalID = id; r.onSignalReceived = Counted(counter ?? received); setup?.Invoke(r); });

    /// <summary>
    /// Every sender uses signal id 7, which the tests' main receivers match.
    /// </summary>
    private KSignalCallSender Sender(System.Action<KSignalCallSender> setup = null) =>
        Make<KSignalCallSender>(s => { s.signalID = 7; s.onSignalSent = Counted(sent); setup?.Invoke(s); });

    private static void Send(KSignalCallSender sender, int times)
    {
        for (var i = 0; i < times; i++)
        {
            sender.SendSignal();
        }
    }

    [Fact]
    public void ASignalReachesTheReceiversWithItsIdOnly()
    {
        var other = new Counter();
        Receiver(7);
        // Id 8 differs from the sender's 7, so this receiver's counter must stay at zero.
        Receiver(8, counter: other);

        Sender().SendSignal();

        Assert.Equal((1, 1, 0), (sent.Calls, received.Calls, other.Calls));
    }

    [Fact]
    public void TheTriggerLimitCapsTheEvent()
    {
        Receiver(7, r => { r.limitEventTriggers = true; r.maxTriggers = 2; });

        // Four sends reach the receiver, but only the first two fire its event.
        Send(Sender(), 4);

        Assert.Equal(2, received.Calls);
    }

    [Fact]
    public void CountingFiresOnEveryRequiredSignalsWithinTheLimit()
    {
        Receiver(7, r => { r.requireSignalCount = true; r.signalsRequired = 3; r.limitEventTriggers = true; r.maxTriggers = 2; });
        var sender = Sender();

        // Five sends complete one round of three and leave two counted towards the next round.
        Send(sender, 5);
        Assert.Equal(1, received.Calls);
        // After nine sends in all, the total must be exactly 2, the maxTriggers cap.
        Send(sender, 4);
        Assert.Equal(2, received.Calls);
    }

    [Fact]
    public void TheSendingLimiterStopsTheSender()
    {
        Receiver(7);

        // The third send is refused, so neither the sent event nor the received event fires for
        // it.
        Send(Sender(s => { s.sendingLimiter = true; s.maxSends = 2; }), 3);

        Assert.Equal((2, 2), (sent.Calls, received.Calls));
    }

    [Fact]
    public void ADisabledReceiverGetsNothing()
    {
        // The inactive receiver must get nothing even though its id matches.
        Receiver(7).gameObject.SetActive(false);

        Sender().SendSignal();

        Assert.Equal(0, received.Calls);
    }
}

public class TriggerTests : HostTest
{
    private static InteractTrigger Trigger() => Make<InteractTrigger>();

    /// <summary>
    /// Cooldowns default to 2 seconds on the given trigger; setup can change that or add a GUID.
    /// </summary>
    private static KTriggerCooldownTimer Cooldown(InteractTrigger trigger, System.Action<KTriggerCooldownTimer> setup = null) =>
        Make<KTriggerCooldownTimer>(c => { c.targetTrigger = trigger; c.cooldownAmount = 2f; setup?.Invoke(c); });

    [Fact]
    public void ACooldownLocksTheTriggerWithACountdownTip()
    {
        StartHost();
        var trigger = Trigger();
        var cooldown = Cooldown(trigger);

        cooldown.StartCooldownRPC();
        // Half a second in, 1.5 seconds remain and the tip shows 1, so only whole seconds are
        // shown.
        Run(0.5f);
        Assert.False(trigger.interactable);
        Assert.Equal("[Cooldown: 1 sec.]", trigger.disabledHoverTip);

        // 2.1 seconds have now passed, which is past the 2-second cooldown.
        Run(1.6f);
        Assert.True(trigger.interactable);
    }

    [Fact]
    public void AGuidCooldownIsPickedUpByARecreatedObjectAndOutlastsClearOnDisable()
    {
        StartHost();
        // Both objects set clearCooldownOnDisable, so the test shows that a cooldown kept by GUID
        // outlives the disable.
        var cooldown = Cooldown(Trigger(), c => { c.GUID = "gate-" + System.Guid.NewGuid(); c.clearCooldownOnDisable = true; });
        cooldown.StartCooldownRPC(3f);
        // The object is destroyed while the 3-second cooldown runs, and a new object finds that
        // cooldown again by its GUID.
        UnityEngine.Object.Destroy(cooldown.gameObject);
        Run(1f);

        var trigger = Trigger();
        var recreated = Cooldown(trigger, c => { c.GUID = cooldown.GUID; c.clearCooldownOnDisable = true; });
        // One short step lets the new object apply the stored cooldown; about 1.98 seconds remain,
        // shown as 1.
        Run(0.02f);
        Assert.False(trigger.interactable);
        Assert.Equal("[Cooldown: 1 sec.]", trigger.disabledHoverTip);

        // Disabling unlocks the trigger at once. Re-enabling locks it again, because the GUID
        // cooldown is still running.
        recreated.gameObject.SetActive(false);
        Assert.True(trigger.interactable);
        recreated.gameObject.SetActive(true);
        Run(0.02f);
        Assert.False(trigger.interactable);

        // About 3.14 seconds have now passed since the 3-second cooldown began.
        Run(2.1f);
        Assert.True(trigger.interactable);
    }

    [Fact]
    public void WithNoListeningNetworkTheCooldownDoesNotStart()
    {
        var trigger = Trigger();

        // Without StartHost, even a 5-second cooldown leaves the trigger interactable.
        Cooldown(trigger).StartCooldownRPC(5f);

        Assert.True(trigger.interactable);
    }

    [Fact]
    public void TheDisablerLocksAndUnlocksTheTrigger()
    {
        StartHost();
        var trigger = Trigger();
        var disabler = Make<KTriggerInteractableDisabler>(d => d.targetTrigger = trigger);

        disabler.DisableTriggerRPC();
        Assert.False(trigger.interactable);
        disabler.EnableTriggerRPC();
        Assert.True(trigger.interactable);
    }

    [Fact]
    public void WithNoListeningNetworkTheDisablerDoesNothing()
    {
        var trigger = Trigger();

        // Without StartHost, the disable call leaves the trigger interactable.
        Make<KTriggerInteractableDisabler>(d => d.targetTrigger = trigger).DisableTriggerRPC();

        Assert.True(trigger.interactable);
    }
}
