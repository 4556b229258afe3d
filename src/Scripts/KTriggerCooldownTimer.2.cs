using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace BrireVio.Scripts
{
    public class KTriggerCooldownTimer : NetworkBehaviour
    {
        [Header("Cooldown Timer")]
        [Space(5)]
        [Tooltip("The InteractTrigger that will be disabled during the cooldown.")]
        public InteractTrigger targetTrigger;

        [Tooltip("The amount of time in seconds for the cooldown.")]
        public float cooldownAmount = 10f;

        [Tooltip("The text to display during the cooldown.")]
        public string CooldownText = "Cooldown:";

        private float cooldownTime = 0f;

        private void Update()
        {
            if (!targetTrigger.interactable)
            {
                if (cooldownTime <= 0f)
                {
                    targetTrigger.interactable = true;
                    return;
                }
                targetTrigger.disabledHoverTip = $"[{CooldownText} {(int)cooldownTime} sec.]";
                cooldownTime -= Time.deltaTime;
            }
        }

        [Rpc(SendTo.Everyone, DeferLocal = true)]
        public void StartCooldownRPC()
        {
            cooldownTime = cooldownAmount;
            targetTrigger.interactable = false;
            KLogger.Debug($"KTriggerCooldownTimer: Cooldown started for {cooldownAmount} seconds.");
            KLogger.Bravenix("KTriggerCooldownTimer: I REALLY hope this works, because I don't want to have to debug this again.");
        }

        [Rpc(SendTo.Everyone, DeferLocal = true)]
        public void StartCooldownRPC(float amount)
        {
            cooldownTime = amount;
            targetTrigger.interactable = false;
            KLogger.Debug($"KTriggerCooldownTimer: Cooldown started for {amount} seconds.");
        }
    }
}
