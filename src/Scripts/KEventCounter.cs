/*
 * Counts calls to Count and raises onCountProgress until numberOfCalls is reached, then raises
 * onCallCountReached, with an option to reset or to block further calls. The count is written only
 * through an RPC sent to clients and host, so every peer holds the same value while the network is
 * listening.
 */
using UnityEngine;
using UnityEngine.Events;
using Unity.Netcode;
namespace BrireVio.Scripts
{
    public class KEventCounter : NetworkBehaviour
    {
        [Header("Event Count")]
        [Space(5f)]
        [Tooltip("The number of times the event has to be called to fire.")]
        [Min(1)]
        public int numberOfCalls;
        public UnityEvent onCountProgress;
        public UnityEvent onCallCountReached;
        [Tooltip("When enabled, the event will only be invoked once.")]
        public bool onlyInvokeOnce = true;
        [Tooltip("When enabled, the event count will reset to 0 after reaching the required number of calls.")]
        public bool ResetOnCountReached = false;
        private int eventCount = 0;
        /// <summary>
        /// Local to each peer and not synced by the RPC.
        /// </summary>
        private bool hasInvoked = false;
        public void Count()
        {
            if (hasInvoked && onlyInvokeOnce)
            {
                KLogger.Debug($"KEventCounter: Event has already been invoked and onlyInvokeOnce is enabled. Ignoring further calls.");
                return;
            }

            // The comparison below reads eventCount right after this call, so it sees the new
            // value only once the RPC has been applied on this peer. With no listening
            // NetworkManager the RPC body returns early and the count stays at 0.
            IncrementCountRPC(1);

            // With numberOfCalls 3, the first two calls raise progress and the third raises the
            // reached event. Without a reset or the once-only lock, every later call raises it
            // again.
            if (eventCount >= numberOfCalls)
            {
                KLogger.Debug($"KEventCounter: Event count has reached the required number of calls ({numberOfCalls}). Invoking event.");
                onCallCountReached?.Invoke();
                if (ResetOnCountReached)
                {
                    KLogger.Debug($"KEventCounter: Resetting event count to 0.");
                    IncrementCountRPC(-eventCount);
                }
                if (onlyInvokeOnce)
                {
                    KLogger.Debug($"KEventCounter: Event will only be invoked once. Disabling further invocations.");
                    hasInvoked = true;
                }
            }
            else
            {
                onCountProgress?.Invoke();
            }
        }

        [Rpc(SendTo.ClientsAndHost)]
        void IncrementCountRPC(int callsAmount)
        {
            if(NetworkManager == null || !NetworkManager.IsListening)
            {
                return;
            }

            eventCount += callsAmount;
            KLogger.Debug($"KEventCounter: Event count incremented to {eventCount}.");
        }
    }
}
