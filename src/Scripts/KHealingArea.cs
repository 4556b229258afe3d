/*
 * Heals the local player while they stand within Distance of this object; each client does this
 * for its own player. Update gates healing on range and tick interval. UpdatePlayerHealing adds
 * fractional health to an accumulator, applies only whole points up to 100, clears the injury
 * flags, and passes the new value to the HUD and to DamagePlayerServerRpc.
 */
using UnityEngine;
using GameNetcodeStuff;
namespace BrireVio.Scripts
{
    internal class KHealingArea : MonoBehaviour
    {
        [Header("Healing Area")]
        [Space(5f)]

        [Tooltip("When active, will heal players within the specified distance.")]
        public bool IsHealingAreaActive = true;
        [Space(3f)]
        [Tooltip("The distance from center where objects will be healed.")]
        public int Distance = 15;
        [Tooltip("How much health will be restored per tick.")]
        public float healRate = 1.0f;
        [Tooltip("The time between each healing tick in seconds. At 0, healing will occur every frame.")]
        public float healTickInterval = 0.5f;
        /// <summary>
        /// Starts at 1, so the first heal after load applies a point at once, unless a reset has
        /// zeroed the accumulator first.
        /// </summary>
        private float healAccumulator = 1.0f; // Accumulates small floats for decimal healRate support

        [Tooltip("Shows a green wireframe sphere around the healing area")]
        public bool ShowGizmo = true;

        [Header("Extras")]
        [Space(3f)]
        [Tooltip("If true, the HUD will flash red like the player was hurt.")]
        public bool hudUpdateLikeHurting = false;

        private float tickTimer = 0f;

        void OnDrawGizmos()
        {
            if (ShowGizmo)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawWireSphere(gameObject.transform.position, Distance);  // sphere around healing area position
            }
        }


        void Update()
        {
            // Negative inspector values are clamped every frame before they are used.
            EnsureValidRuntimeValues();

            if (!IsHealingAreaActive)
            {
                return;
            }

            PlayerControllerB localPlayer = GameNetworkManager.Instance?.localPlayerController;
            if (localPlayer == null)
            {
                healAccumulator = 0f;
                return;
            }

            // Comparing squared distances avoids a square root: Distance 15 means within 225
            // squared units.
            float sqrDistance = (localPlayer.transform.position - transform.position).sqrMagnitude;
            float maxDistance = Distance;
            if (sqrDistance <= maxDistance * maxDistance)
            {
                // bypass timer if healTickInterval is 0 or under, will instantly heal each frame.
                if (healTickInterval > 0f)
                {
                    tickTimer += Time.deltaTime;
                    if (tickTimer >= healTickInterval)
                    {
                        // Passes the full elapsed time rather than the interval, so frames that
                        // overshoot the interval still count.
                        UpdatePlayerHealing(localPlayer, tickTimer);
                        tickTimer = 0f;
                    }

                }
                else
                {
                    UpdatePlayerHealing(localPlayer, Time.deltaTime);
                }
            }
            else
            {
                // Leaving the area discards partial progress and restarts the tick.
                healAccumulator = 0f;
                tickTimer = 0f;
            }

        }

        void UpdatePlayerHealing(PlayerControllerB localPlayer, float deltaTime)
        {
            if (!IsHealingAreaActive) { return; }

            if (localPlayer.isPlayerDead)
            {
                healAccumulator = 0f;
                return;
            }

            // Healing stops at 100. The accumulator is emptied so fractional progress is not saved
            // up while health is full.
            if (localPlayer.health >= 100)
            {
                healAccumulator = 0f;
                return;
            }

            // The gain is healRate times elapsed seconds, so healRate acts per second. A healRate
            // of 1 with 0.5 s ticks adds 0.5 per tick, which is one point every second tick.
            healAccumulator += healRate * deltaTime;
            KLogger.Debug($"KHealingArea: Healed player {localPlayer.playerClientId} for {healRate} health."); // Since players are considered NetworkObjects, this works on clients.

            int wholePart = (int)healAccumulator;
            if (wholePart <= 0)
            {
                return;
            }

            // Only the whole part is applied. The remainder, such as 0.5 from 1.5, carries over to
            // the next tick.
            healAccumulator -= wholePart;
            localPlayer.health = Mathf.Min(100, localPlayer.health + wholePart);
            // Reaching 20 health clears both the critical and the bleeding states.
            if (localPlayer.health >= 20 && (localPlayer.criticallyInjured || localPlayer.bleedingHeavily))
            {
                localPlayer.criticallyInjured = false;
                localPlayer.bleedingHeavily = false;
            }

             HUDManager.Instance.UpdateHealthUI(localPlayer.health, hudUpdateLikeHurting);
             localPlayer.DamagePlayerServerRpc(0, localPlayer.health); // null damage, but still


        }

        private void OnValidate()
        {
            if (Distance < 0)
            {
                KLogger.Warning($"KHealingArea: Negative Distance was set up ({Distance}), clamped to 0.");
                Distance = 0;
            }

            if (healRate < 0f)
            {
                KLogger.Warning($"KHealingArea: Negative healRate was set up ({healRate}), clamped to 0.");
                healRate = 0f;
            }

            if (healTickInterval < 0f)
            {
                KLogger.Warning($"KHealingArea: Negative healTickInterval was set up ({healTickInterval}), clamped to 0.5.");
                // In the editor a negative interval becomes 0.5, while EnsureValidRuntimeValues
                // turns it into 0, which heals every frame.
                healTickInterval = 0.5f;
            }
        }

        private void EnsureValidRuntimeValues()
        {
            if (Distance < 0)
            {
                Distance = 0;
            }

            if (healRate < 0f)
            {
                healRate = 0f;
            }

            if (healTickInterval < 0f)
            {
                healTickInterval = 0f;
            }
        }
    }
}
