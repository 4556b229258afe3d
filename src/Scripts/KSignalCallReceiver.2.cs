using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;

namespace BrireVio.Scripts
{
    /// <summary>
    /// Receives signals from KSignalCallSenders and invokes a UnityEvent when the ID matches.
    /// </summary>
    public class KSignalCallReceiver : NetworkBehaviour
    {
        public static HashSet<KSignalCallReceiver> Receivers { get; } = new HashSet<KSignalCallReceiver>();

        [Header("Signal Call Receiver")]
        [Space(5)]
        [Tooltip("The ID of the signal that should match the sender.")]
        public int signalID;

        [Space(3)]
        [Tooltip("Event invoked after receiving the matching signal, If 'Require Signal Count' is enabled, this event will be invoked after receiving the required number of matching signals.")]
        public UnityEvent onSignalReceived;

        [Space(5)]
        [Tooltip("Enable this to limit the number of times the event can be triggered.")]
        public bool limitEventTriggers;

        [Min(1)]
        [Tooltip("The maximum number of times the event can be triggered when 'Limit Event Triggers' is enabled.")]
        public int maxTriggers = 1;

        [Space(5)]
        [Tooltip("Enable this to wait for a specific number of matching signals before triggering the event.")]
        public bool requireSignalCount;

        [Min(1)]
        [Tooltip("Number of matching signals required before triggering the event.")]
        public int signalsRequired = 1;

        private int receivedSignalCount = 0;
        private int eventTriggerCount = 0;

        private void OnEnable() => Receivers.Add(this);
        private void OnDisable() => Receivers.Remove(this);

        public void ReceiveSignal(int senderID)
        {
            KLogger.Debug($"KSignalCallReceiver: Received signal with ID {senderID}. Expected signal ID is {signalID}.");

            if (senderID != signalID)
            {
                KLogger.Debug($"KSignalCallReceiver: Signal ID ({senderID}) does not match expected ID ({signalID}). Ignoring signal.");
                return; // Ignore signals with mismatched IDs
            }

            if (!requireSignalCount)
            {
                // Limit event triggers by maxTriggers
                if (limitEventTriggers && eventTriggerCount >= Mathf.Max(1, maxTriggers))
                {
                    KLogger.Debug($"KSignalCallReceiver: Event trigger count {eventTriggerCount} exceeds maximum allowed triggers {maxTriggers}. Event will not be invoked.");
                    return; // Skip invoking if the max trigger limit is reached
                }
                else if (limitEventTriggers)
                {
                    IncrementTriggersInvokedRPC(eventTriggerCount + 1); // Increment the event trigger count if limitEventTriggers is enabled
                    KLogger.Debug($"KSignalCallReceiver: Limit event triggers is enabled. Current event trigger count is {eventTriggerCount}/{maxTriggers}.");
                }

                KLogger.Debug($"KSignalCallReceiver: Signal ID {senderID} matches expected ID {signalID}. Invoking event.");
                onSignalReceived?.Invoke(); // Invoke the event if the signal ID matches.
                return;
            }
            else 
            { 
                // Limit event triggers by maxTriggers before attempting to increment receivedSignalCount
                if (limitEventTriggers && eventTriggerCount >= Mathf.Max(1, maxTriggers))
                {
                    KLogger.Debug($"KSignalCallReceiver: Event trigger count {eventTriggerCount} exceeds maximum allowed triggers {maxTriggers}. Event will not be invoked.");
                    return; // Skip invoking if the max trigger limit is reached
                }

                IncrementReceivedSignalsRPC(receivedSignalCount + 1); // Increment the received signal count after passing maxTriggers limit check
                KLogger.Debug($"KSignalCallReceiver: Signal ID {senderID} matches expected ID {signalID}. Received signal count is {receivedSignalCount}.");

                if (receivedSignalCount < Mathf.Max(1, signalsRequired))
                {
                    KLogger.Debug($"KSignalCallReceiver: Received signal count {receivedSignalCount} but it is still less than the required ({signalsRequired}). Waiting for more signals.");
                    return; // Wait until the required number of signals is received
                }

                if (limitEventTriggers)
                {
                    IncrementTriggersInvokedRPC(eventTriggerCount + 1); // Increment the event trigger count if limitEventTriggers is enabled
                    KLogger.Debug($"KSignalCallReceiver: Limit event triggers is enabled. Current event trigger count is {eventTriggerCount}/{maxTriggers}.");
                }

                KLogger.Debug($"KSignalCallReceiver: Received required signal count {signalsRequired}. Invoking event.");
                IncrementReceivedSignalsRPC(0); // Reset the received signal count after invoking the event.
                onSignalReceived?.Invoke(); // Invoke the event after receiving the required number of signals.
                return;
            }
        }

        [Rpc(SendTo.Everyone)]
        public void IncrementTriggersInvokedRPC(int triggersInvoked)
        {
            eventTriggerCount = triggersInvoked;
            KLogger.Debug($"KSignalCallReceiver: Number of triggers invoked is {eventTriggerCount}.");
        }

        [Rpc(SendTo.Everyone)]
        public void IncrementReceivedSignalsRPC(int receivedSignals)
        {
            receivedSignalCount = receivedSignals;
            KLogger.Debug($"KSignalCallReceiver: Number of received signals is {receivedSignalCount}.");
        }
    }
}
