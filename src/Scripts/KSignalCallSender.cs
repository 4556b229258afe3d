/*
 * Networked sender that fires a local UnityEvent and passes its signalID to every receiver in
 * KSignalCallReceiver.Receivers, optionally capping the number of sends. The count is shared
 * through an RPC sent to clients and host. Each peer updates sendCount and hasSent only when that
 * RPC arrives, and checks the cap locally. Whether a receiver reacts to a given ID is decided in
 * its ReceiveSignal.
 */
using UnityEngine;
using Unity.Netcode;
using UnityEngine.Events;

namespace BrireVio.Scripts;

public class KSignalCallSender : NetworkBehaviour
{
    [Header("Signal Call Sender")]
    [Space(5)]
    [Tooltip("The ID of the signal that should match the receiver.")]
    public int signalID;
    [Space(3)]
    [Tooltip("When enabled, it will send the signal a limited number of times.")]
    public bool sendingLimiter = false;
    [Space(3)]
    [Tooltip("The maximum number of times the signal can be sent when 'Sending Limiter' is enabled.")]
    [Min(1)]
    public int maxSends = 1;
    [Space(3)]
    [Tooltip("Event invoked when the signal is sent.")]
    public UnityEvent onSignalSent;

    /// <summary>
    /// Changed only inside IncrementSignalsSentRPC, never directly by SendSignal.
    /// </summary>
    private int sendCount = 0;
    private bool hasSent = false;

    /// <summary>
    /// Sends the specified signal to all registered KSignalCallReceivers, respecting the sending limiter if enabled.
    /// </summary>
    public void SendSignal()
    {
        KLogger.Debug($"KSignalCallSender: Attempting to send signal with ID {signalID}.");

        // Once capped, neither onSignalSent nor any receiver is reached.
        if (sendingLimiter && hasSent)
        {
            KLogger.Debug($"KSignalCallSender: Signal with ID {signalID} has already been sent and 'Sending Limiter' is enabled. Signal will not be sent again.");
            return;
        }

        if (!sendingLimiter || !hasSent)
        {
            KLogger.Debug($"KSignalCallSender: Invoking 'onSignalSent' event for signal with ID {signalID}.");
            onSignalSent?.Invoke();
        }

        if (sendingLimiter && !hasSent)
        {
            // Proposes the next count rather than incrementing remotely. Calls made before the RPC
            // is applied all propose the same number. With maxSends 2, the first send sets the
            // count to 1 and the second to 2, which sets hasSent, so a third send is blocked.
            IncrementSignalsSentRPC(sendCount + 1);
            KLogger.Debug($"KSignalCallSender: 'Sending Limiter' is enabled. Current send count is {sendCount}. Maximum allowed sends is {maxSends}.");
        }

        // Receivers are notified whether or not the limiter is enabled; null entries are skipped.
        foreach (var receiver in KSignalCallReceiver.Receivers)
        {
            if (receiver != null)
            {
                KLogger.Debug($"KSignalCallSender: Sending signal with ID {signalID} to receiver {receiver.name}.");
                receiver.ReceiveSignal(signalID);
            }
        }
    }

    [Rpc(SendTo.ClientsAndHost)]
    public void IncrementSignalsSentRPC(int signalsSent)
    {
        // Ignored when networking is absent or not listening; the count then never advances, so
        // the cap never engages.
        if (NetworkManager == null || !NetworkManager.IsListening) return;

        sendCount = signalsSent;

        // Uses >=, so with maxSends 1 the first applied RPC already blocks further sends.
        if (sendCount >= maxSends)
        {
            KLogger.Debug($"KSignalCallSender: Signal with ID {signalID} has reached the maximum send limit of {maxSends}. It will not be sent again.");
            hasSent = true;
        }

        KLogger.Debug($"KSignalCallSender: Number of signals sent is {sendCount}.");
    }
}
