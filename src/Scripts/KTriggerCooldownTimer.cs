/*
 * Locks an InteractTrigger for a set time after StartCooldownRPC runs on every client and the
 * host, and shows the seconds left as the trigger's disabled hover tip. Without a GUID, each
 * instance counts its own timer down by frame time while the trigger is locked. With a GUID, the
 * end time lives in static dictionaries keyed by that GUID, so a recreated object with the same
 * GUID picks up the remaining time in Update. Each peer computes that end time from its own clock
 * when the RPC arrives.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace BrireVio.Scripts;

/// <summary>
///     A networked controller that adds a cooldown timer to a trigger.
/// </summary>
public class KTriggerCooldownTimer : NetworkBehaviour
{
    [Header("Cooldown Timer")]
    [Space(5f)]
    [Tooltip("The InteractTrigger that will be disabled during the cooldown.")]
    public InteractTrigger targetTrigger;
    
    [Tooltip("The amount of time in seconds for the cooldown.")]
    public float cooldownAmount = 10f;
    
    [Tooltip("The text to display during the cooldown.")]
    public string CooldownText = "Cooldown:";

    [Tooltip("When enabled, the cooldown will be cleared when the object is disabled. Note that this will NOT affect the GUID-based cooldown.")]
    public bool clearCooldownOnDisable = false;

    [Space(10f)]
    [Header("Optional Settings")]
    [Tooltip("An optional unique identifier for this cooldown timer. This will be used to resume the cooldown even if the object is destroyed and recreated. Leave empty to not use this feature.")]
    public string GUID;

    /// <summary>
    /// Seconds left in the per-instance countdown; Update reads it only when GUID is blank.
    /// </summary>
    private float cooldownTime;

    // Making these static to persist across the lifetime of the game, even if the object is destroyed and recreated.
    private static readonly Dictionary<string, bool> CooldownStates = [];
    /// <summary>
    /// A GUID has entries in both dictionaries only while its cooldown is active; expiry removes
    /// both together.
    /// </summary>
    private static readonly Dictionary<string, float> CooldownEndTimes = [];


    private void Update()
    {
        if (!string.IsNullOrWhiteSpace(this.GUID))
        {
            this.UpdateGuidCooldown();
        }
        else if (!this.targetTrigger.interactable)
        {
            // The countdown only advances while the trigger is locked, so anything else that
            // re-enables the trigger ends it early.
            if (this.cooldownTime <= 0f)
            {
                this.targetTrigger.interactable = true;
            }
            else
            {
                // The cast truncates, so 9.7 seconds shows as "[Cooldown: 9 sec.]" and the final
                // second shows 0.
                this.targetTrigger.disabledHoverTip = $"[{this.CooldownText} {(int) this.cooldownTime} sec.]";
                this.cooldownTime -= Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// DeferLocal makes the calling peer run its own copy on the next frame rather than
    /// immediately.
    /// </summary>
    [Rpc(SendTo.ClientsAndHost, DeferLocal = true)]
    public void StartCooldownRPC()
    {
        if (this.NetworkManager == null || !this.NetworkManager.IsListening) 
        {
            return;
        }
        
        this.cooldownTime = this.cooldownAmount;
        this.targetTrigger.interactable = false;

        // Also records the shared end time when a GUID is set; with a blank GUID the call returns
        // without effect.
        this.StartGuidCooldown(this.cooldownAmount);
        
        KLogger.Debug($"KTriggerCooldownTimer: Cooldown for {gameObject.name} started for {this.cooldownAmount} seconds.");
        KLogger.Bravenix("KTriggerCooldownTimer: I REALLY hope this works, because I don't want to have to debug this again.");
    }
    
    [Rpc(SendTo.ClientsAndHost, DeferLocal = true)]
    public void StartCooldownRPC(float amount)
    {
        if (this.NetworkManager == null || !this.NetworkManager.IsListening) 
        {
            return;
        }
        
        this.cooldownTime = amount;
        this.targetTrigger.interactable = false;

        this.StartGuidCooldown(amount);

        KLogger.Debug($"KTriggerCooldownTimer: Cooldown for {gameObject.name} started for {amount} seconds.");
    }

    private void StartGuidCooldown(float amount)
    {
        if (string.IsNullOrWhiteSpace(this.GUID))
        {
            return;
        }
        
        CooldownStates[this.GUID] = true;
        // Example: started at Time.time 100 with amount 10, the end time is 110 and the trigger
        // unlocks on the first Update at or after 110.
        CooldownEndTimes[this.GUID] = Time.time + amount;

        KLogger.Debug($"KTriggerCooldownTimer: GUID {this.GUID} cooldown started for {amount} seconds.");
    }

    private void UpdateGuidCooldown()
    {
        // Update the cooldown state based on the end time
        if (this.targetTrigger == null || !CooldownStates.TryGetValue(this.GUID, out var isCooldownActive) || !isCooldownActive || !CooldownEndTimes.TryGetValue(this.GUID, out var endTime))
        {
            return;
        }

        var remainingTime = endTime - Time.time;
        if (remainingTime <= 0f)
        {
            CooldownStates.Remove(this.GUID);
            CooldownEndTimes.Remove(this.GUID);
            this.targetTrigger.interactable = true;
        }
        else
        {
            this.targetTrigger.interactable = false;
            this.targetTrigger.disabledHoverTip = $"[{this.CooldownText} {(int) remainingTime} sec.]";
        }
    }

    private void OnDisable()
    {
        if (this.clearCooldownOnDisable)
        {
            // Only the per-instance timer is cleared; if a GUID cooldown still has time left, the
            // first Update after re-enabling locks the trigger again.
            this.cooldownTime = 0f;
            this.targetTrigger.interactable = true;
            KLogger.Debug("KTriggerCooldownTimer: Cooldown for " + gameObject.name + " cleared on disable.");
        }
    }
}
