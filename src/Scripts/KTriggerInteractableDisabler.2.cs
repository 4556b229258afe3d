using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace BrireVio.Scripts
{
    /// <summary>
    /// A simple script to disable or enable an InteractTrigger.
    /// </summary>
    public class KTriggerInteractableDisabler : NetworkBehaviour
    {
        [Header("Trigger Interactable Disabler")]
        [Space(5)]
        [Tooltip("The InteractTrigger that will be disabled/enabled.")]
        public InteractTrigger targetTrigger;

        [Rpc(SendTo.Everyone, DeferLocal = true)]
        public void DisableTriggerRPC()
        {
            targetTrigger.interactable = false;
            KLogger.Debug("KTriggerInteractableDisabler: Trigger disabled.");
        }

        [Rpc(SendTo.Everyone, DeferLocal = true)]
        public void EnableTriggerRPC()
        {
            targetTrigger.interactable = true;
            KLogger.Debug("KTriggerInteractableDisabler: Trigger enabled.");
        }
    }
}
