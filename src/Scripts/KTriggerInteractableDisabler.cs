/*
 * Locks or unlocks one InteractTrigger on every peer: each RPC runs on all clients and the host,
 * with the caller's own copy deferred a frame, and sets the trigger's interactable flag, doing
 * nothing while no NetworkManager is listening.
 */
using Unity.Netcode;
using UnityEngine;

namespace BrireVio.Scripts;

public class KTriggerInteractableDisabler : NetworkBehaviour
{
    [Header("Trigger Interactable Disabler")]
    [Space(5f)]
    [Tooltip("The InteractTrigger that will be disabled/enabled.")]
    public InteractTrigger targetTrigger;
    
    [Rpc(SendTo.ClientsAndHost, DeferLocal = true)]
    public void DisableTriggerRPC()
    {
        if (this.NetworkManager == null || !this.NetworkManager.IsListening) 
        {
            return;
        }
        
        // There is no timer or counter, so the flag stays as set until something else changes it.
        this.targetTrigger.interactable = false;
        
        KLogger.Debug($"KTriggerInteractableDisabler: Trigger disabled. ({this.targetTrigger.name})");
    }
    
    [Rpc(SendTo.ClientsAndHost, DeferLocal = true)]
    public void EnableTriggerRPC()
    {
        if (this.NetworkManager == null || !this.NetworkManager.IsListening) 
        {
            return;
        }
        
        this.targetTrigger.interactable = true;

        KLogger.Debug($"KTriggerInteractableDisabler: Trigger enabled. ({this.targetTrigger.name})");
    }
}
