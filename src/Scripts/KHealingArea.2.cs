using GameNetcodeStuff;
using UnityEngine;

namespace BrireVio.Scripts
{
    #region KHealingArea
    internal class KHealingArea : MonoBehaviour
    {
        [Header("Healing Area")]
        [Space(5)]
        [Tooltip("When active, will heal players within the specified distance.")]
        public bool IsHealingAreaActive = true;

        [Space(3)]
        [Tooltip("The distance from center where objects will be healed.")]
        public int Distance = 15;

        [Tooltip("How much health will be restored per tick.")]
        public float healRate = 1f;

        [Tooltip("The time between each healing tick in seconds. At 0, healing will occur every frame.")]
        public float healTickInterval = 0.5f;
        private float healAccumulator = 1f;
        private float tickTimer = 0f;

        [Tooltip("Shows a green wireframe sphere around the healing area")]
        public bool ShowGizmo = true;

        [Space(3)]
        [Header("Extras")]
        [Tooltip("If true, the HUD will flash red like the player was hurt.")]
        public bool hudUpdateLikeHurting = false;

        void OnDrawGizmos()
        {
            if (ShowGizmo)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawWireSphere(gameObject.transform.position, Distance);
            }
        }

        void Update()
        {
            EnsureValidRuntimeValues();

            if (!IsHealingAreaActive)
                return;

            var localPlayer = GameNetworkManager.Instance?.localPlayerController;
            if (localPlayer == null)
            {
                healAccumulator = 0f;
                return;
            }

            float dist = (localPlayer.transform.position - transform.position).sqrMagnitude;
            float distSqr = (float)Distance * Distance;
            if (dist <= distSqr)
            {
                if (healTickInterval > 0)
                {
                    tickTimer += Time.deltaTime;
                    if (tickTimer >= healTickInterval)
                    {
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
                healAccumulator = 0f;
                tickTimer = 0f;
            }
        }

        private void UpdatePlayerHealing(PlayerControllerB localPlayer, float deltaTime)
        {
            if (IsHealingAreaActive)
            {
                if (localPlayer.isPlayerDead == false && localPlayer.health < 100)
                {
                    healAccumulator += healRate * deltaTime;
                    KLogger.Debug($"KHealingArea: Healed player {localPlayer.playerClientId} for {healRate} health.");

                    if (healAccumulator >= 1f)
                    {
                        int wholeHeal = (int)healAccumulator;
                        healAccumulator -= wholeHeal;
                        localPlayer.health = Mathf.Min(100, localPlayer.health + wholeHeal);
                        if (localPlayer.health >= 20)
                        {
                            if (localPlayer.criticallyInjured || localPlayer.bleedingHeavily)
                            {
                                localPlayer.criticallyInjured = false;
                                localPlayer.bleedingHeavily = false;
                            }
                        }
                        HUDManager.Instance.UpdateHealthUI(localPlayer.health, hudUpdateLikeHurting);
                        localPlayer.DamagePlayerServerRpc(0, localPlayer.health);
                    }
                }
                else
                {
                    healAccumulator = 0f;
                }
            }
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
                healTickInterval = 0.5f;
            }
        }

        private void EnsureValidRuntimeValues()
        {
            if (Distance < 0) Distance = 0;
            if (healRate < 0f) healRate = 0f;
            if (healTickInterval < 0f) healTickInterval = 0f;
        }
    }
    #endregion
}
