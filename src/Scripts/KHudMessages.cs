using System.Diagnostics.CodeAnalysis;
using Unity.Netcode;
using UnityEngine;

namespace BrireVio.Scripts
{
    #region KHudMessages
    /// <summary>
    /// Exposes HUD actions as public methods that other components can call. Each non-RPC method
    /// checks HUDManager.Instance first and logs a warning instead of acting when it is missing.
    /// </summary>
    internal class KHudMessages : NetworkBehaviour
    {
        private string StatusEffectMessageProperty
        {
            get { return customStatusEffectMessage; }
            set { customStatusEffectMessage = value; }
        }

        [Header("Display Status Effect")]
        [Tooltip("When called, display a custom status effect.")]
        [SerializeField, TextArea(2, 20)] public string customStatusEffectMessage = "VISIBILITY LOW!\n\nSteam leak detected in area";
        /// <summary>
        /// Shows customStatusEffectMessage, which is editable in the Inspector as a 2–20 line text
        /// area, through the game's status-effect HUD.
        /// </summary>
        public void displayStatusEffect()
        {
            if (HUDManager.Instance != null)
            {
                HUDManager.Instance.DisplayStatusEffect(customStatusEffectMessage);
                KLogger.Debug($"Displayed status effect: {customStatusEffectMessage}");
            }
            else
            {
                KLogger.Warning($"Cannot display status effect.");
            }
        }

        [Space(3)]
        [Header("Display Ship Message")]
        [Tooltip("When called, display a custom ship message.")]
        [SerializeField] public DialogueSegment[] customShipMessage;
        /// <summary>
        /// Passes the whole customShipMessage segment array to the HUD dialogue reader as it
        /// stands.
        /// </summary>
        public void displayShipMessage()
        {
            if (HUDManager.Instance != null)
            {
                HUDManager.Instance.ReadDialogue(customShipMessage);
                KLogger.Debug($"Displayed ship message: {customShipMessage}");
            }
            else
            {
                KLogger.Warning($"Cannot display ship message.");
            }
        }

        [Space(3)]
        [Header("Extra HUD Stuff")]
        [Tooltip("(NOT WORKING, for now it will always be 10 seconds) When called, display the Gunkfish's slime on the visor this amount of seconds.")]
        public float customSlimeOnFace = 10f;

        /// <summary>
        /// RequireOwnership = false lets any client call this, not just the object's owner. The
        /// server then relays the player id to every client.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void SlimeOnFaceServerRpc(int playerId)
        {
            SlimeOnFaceClientRpc(playerId);
        }

        [ClientRpc]
        public void SlimeOnFaceClientRpc(int playerId)
        {
            // Runs on every client. Clients whose local player id differs from playerId apply the
            // slime, while the targeted player's own client only logs a warning. playerId indexes
            // allPlayerScripts directly, so it must be in range.
            if (playerId != (int)GameNetworkManager.Instance.localPlayerController.playerClientId)
            {
                // The slime value comes from customSlimeOnFace, and that player's first two face
                // decals are switched on.
                StartOfRound.Instance.allPlayerScripts[playerId].slimeOnFace = customSlimeOnFace;
                StartOfRound.Instance.allPlayerScripts[playerId].slimeOnFaceDecals[0].gameObject.SetActive(true);
                StartOfRound.Instance.allPlayerScripts[playerId].slimeOnFaceDecals[1].gameObject.SetActive(true);
                KLogger.Debug($"Displayed slime on face for {customSlimeOnFace} seconds.");
            }
            else
            {
                KLogger.Warning($"Cannot display slime on face for local player.");
            }
        }

        /// <summary>
        /// Unlike the RPC pair, this acts only locally through the HUD's helmet-spit effect, with
        /// no network call.
        /// </summary>
        public void displaySlimeOnFace()
        {
            if (HUDManager.Instance != null)
            {
                HUDManager.Instance.DisplaySpitOnHelmet();
            }
            else
            {
                KLogger.Warning($"Cannot display slime on face.");
            }
        }
    }
    #endregion
}
