using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace BrireVio.Scripts
{
    #region KEventCounter
    public class KEventCounter : NetworkBehaviour
    {
        [Header("Event Count")]
        [Space(5)]
        [Tooltip("The number of times the event has to be called to fire.")]
        [Min(1)] public int numberOfCalls;

        public UnityEngine.Events.UnityEvent onCountProgress;
        public UnityEngine.Events.UnityEvent onCallCountReached;

        [Tooltip("When enabled, the event will only be invoked once.")]
        public bool onlyInvokeOnce = true;

        [Tooltip("When enabled, the event count will reset to 0 after reaching the required number of calls.")]
        public bool ResetOnCountReached = false;

        private int eventCount = 0;
        private bool hasInvoked = false;

        public void Count()
        {
            if (hasInvoked && onlyInvokeOnce)
            {
                KLogger.Debug("KEventCounter: Event has already been invoked and onlyInvokeOnce is enabled. Ignoring further calls.");
                return;
            }

            IncrementCountRPC(eventCount + 1);

            if (eventCount >= numberOfCalls)
            {
                KLogger.Debug($"KEventCounter: Event count has reached the required number of calls ({numberOfCalls}). Invoking event.");
                onCallCountReached?.Invoke();

                if (ResetOnCountReached)
                {
                    KLogger.Debug("KEventCounter: Resetting event count to 0.");
                    IncrementCountRPC(0);
                }

                if (onlyInvokeOnce)
                {
                    KLogger.Debug("KEventCounter: Event will only be invoked once. Disabling further invocations.");
                    hasInvoked = true;
                }
            }
            else
            {
                onCountProgress?.Invoke();
            }
        }

        [Rpc(SendTo.ClientsAndHost)]
        private void IncrementCountRPC(int callsAmount)
        {
            var nm = NetworkManager;
            if (nm == null || !nm.IsListening)
                return;

            eventCount = callsAmount;
            KLogger.Debug($"KEventCounter: Event count incremented to {eventCount}.");
        }
    #endregion
    }
}
