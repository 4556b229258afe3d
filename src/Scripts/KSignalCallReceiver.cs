/*
 * Counts signals whose ID matches and fires a UnityEvent once enough have arrived, optionally
 * capping how many times it can fire. Enabled instances register themselves in a static set so
 * callers can reach every active receiver with a sender ID. ReceiveSignal makes the decisions, but
 * both counters are written only through RPCs sent to the clients and host, which keeps every
 * peer's counts in step. These RPCs do not defer the local call, so the caller's own counter is
 * already updated on the line after each RPC call.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;

namespace BrireVio.Scripts;

/// <summary>
///     A networked controller that listens for signal calls
/// </summary>
public class KSignalCallReceiver : NetworkBehaviour
{
    [Header("Signal Call Receiver")]
    [Space(5f)]
    [Tooltip("The ID of the signal that should match the sender.")]
    public int signalID;
    
    [Space(3f)]
    [Tooltip("Event invoked after receiving the matching signal, If 'Require Signal Count' is enabled, this event will be invoked after receiving the required number of matching signals.")]
    public UnityEvent onSignalReceived;

    [Space(5f)]
    [Tooltip("Enable this to limit the number of times the event can be triggered.")]
    public bool limitEventTriggers;
    
    [Space(5f)]
    [Tooltip("Enable this to wait for a specific number of matching signals before triggering the event.")]
    public bool requireSignalCount;

    [Min(1)]
    [Tooltip("The maximum number of times the event can be triggered when 'Limit Event Triggers' is enabled.")]
    public int maxTriggers = 1;

    [Min(1)]
    [Tooltip("Number of matching signals required before triggering the event.")]
    public int signalsRequired = 1;

    /// <summary>
    /// Matching signals received since the event last fired; set back to zero each time the
    /// required count is reached.
    /// </summary>
    private int receivedSignalCount;
    /// <summary>
    /// How many times the event has fired; compared against maxTriggers only when
    /// limitEventTriggers is on, and never reset here.
    /// </summary>
    private int eventTriggerCount;


    /// <summary>
    /// Holds only enabled receivers: OnEnable adds and OnDisable removes, and a repeated add leaves
    /// a single entry.
    /// </summary>
    public static HashSet<KSignalCallReceiver> Receivers { get; } = [];


    private void OnEnable()
    {
        Receivers.Add(this);
    }

    private void OnDisable()
    {
        Receivers.Remove(this);
    }

    public void ReceiveSignal(int senderID)
    {
        
        KLogger.Debug($"KSignalCallReceiver: Received signal with ID {senderID}. Expected signal ID is {this.signalID}.");

        if (senderID != this.signalID)
        {
            KLogger.Debug($"KSignalCallReceiver: Signal ID ({senderID}) does not match expected ID ({this.signalID}). Ignoring signal.");
            return;
        }

        if (!this.requireSignalCount)
        {
            // Mathf.Max covers maxTriggers set to zero or below from code, since the Min attribute
            // only constrains the inspector; a value of 0 still allows one trigger.
            if (this.limitEventTriggers && this.eventTriggerCount >= Mathf.Max(1, this.maxTriggers))
            {
                KLogger.Debug($"KSignalCallReceiver: Event trigger count {this.eventTriggerCount} exceeds maximum allowed triggers {this.maxTriggers}. Event will not be invoked.");
                return;
            }

            if (this.limitEventTriggers)
            {
                this.IncrementTriggersInvokedRPC(this.eventTriggerCount + 1);
                KLogger.Debug($"KSignalCallReceiver: Limit event triggers is enabled. Current event trigger count is {this.eventTriggerCount}/{this.maxTriggers}.");
            }
            
            KLogger.Debug($"KSignalCallReceiver: Signal ID {senderID} matches expected ID {this.signalID}. Invoking event.");
            this.onSignalReceived?.Invoke();
            return;
        }

        if (this.limitEventTriggers && this.eventTriggerCount >= Mathf.Max(1, this.maxTriggers))
        {
            KLogger.Debug($"KSignalCallReceiver: Event trigger count {this.eventTriggerCount} exceeds maximum allowed triggers {this.maxTriggers}. Event will not be invoked.");
            return;
        }
        
        // Counting mode, for example with signalsRequired 3 and a limit of 2: signals one and two
        // raise the count to 1 and 2 and return below; the third reaches 3, raises the trigger
        // count to 1, clears the count and fires. After a second round the trigger count is 2, and
        // later signals stop at the check above before they are counted.
        this.IncrementReceivedSignalsRPC(this.receivedSignalCount + 1);
        KLogger.Debug($"KSignalCallReceiver: Signal ID {senderID} matches expected ID {this.signalID}. Received signal count is {this.receivedSignalCount}.");
        
        if (this.receivedSignalCount < Mathf.Max(1, this.signalsRequired))
        {
            KLogger.Debug($"KSignalCallReceiver: Received signal count {this.receivedSignalCount} but it is still less than the required ({this.signalsRequired}). Waiting for more signals.");
            return;
        }

        if (this.limitEventTriggers)
        {
            this.IncrementTriggersInvokedRPC(this.eventTriggerCount + 1);
            KLogger.Debug($"KSignalCallReceiver: Limit event triggers is enabled. Current event trigger count is {this.eventTriggerCount}/{this.maxTriggers}.");
        }
        
        KLogger.Debug($"KSignalCallReceiver: Received required signal count {this.signalsRequired}. Invoking event.");
        // The counter is cleared before the event runs, so a handler that sends another matching
        // signal starts a new round from zero.
        this.IncrementReceivedSignalsRPC(0);
        this.onSignalReceived?.Invoke();
    }

    [Rpc(SendTo.ClientsAndHost)]
    public void IncrementTriggersInvokedRPC(int triggersInvoked)
    {
        // When no NetworkManager is listening the RPC body returns early and the counter keeps its
        // old value.
        if (this.NetworkManager == null || !this.NetworkManager.IsListening)
        {
            return;
        }
        
        // Sets an absolute value rather than adding one, so every peer ends with the number the
        // caller computed.
        this.eventTriggerCount = triggersInvoked;
        KLogger.Debug($"KSignalCallReceiver: Number of triggers invoked is {this.eventTriggerCount}.");
    }
    
    [Rpc(SendTo.ClientsAndHost)]
    public void IncrementReceivedSignalsRPC(int receivedSignals)
    {
        if (this.NetworkManager == null || !this.NetworkManager.IsListening)
        {
            return;
        }
        
        this.receivedSignalCount = receivedSignals;
        KLogger.Debug($"KSignalCallReceiver: Number of received signals is {this.receivedSignalCount}.");
    }
}
