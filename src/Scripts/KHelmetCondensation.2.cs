using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace BrireVio.Scripts
{
    #region KHelmetCondensation
    internal class KHelmetCondensation : MonoBehaviour
    {
        [Header("Helmet Condensation")]
        [Space(5)]
        [Tooltip("When enabled, helmet condensation will be turned on when looking up.")]
        public bool onEnable;

        [Space(3)]
        [Tooltip("When enabled, if there's a custom material set up it will apply it.")]
        [HideInInspector]
        public bool useCustomMaterial;

        [Tooltip("The custom material to use for the helmet condensation effect, if there's none, the default material will be used.")]
        [HideInInspector]
        public Material customHelmetCondensationMaterial;
        private Material originalHelmetCondensationMaterial;
        private bool originalMaterialStored = false;

        public void Awake()
        {
            if (HUDManager.Instance != null)
            {
                // Store the original material immediately on script awake
                originalHelmetCondensationMaterial = HUDManager.Instance.helmetCondensationMaterial;
                originalMaterialStored = true;
                KLogger.Debug("KHelmetCondensation: Stored original helmet condensation material");
            }
        }

        public void OnEnable()
        {
            if (onEnable)
            {
                // Ensure we have the original material stored
                if (!originalMaterialStored && HUDManager.Instance != null)
                {
                    originalHelmetCondensationMaterial = HUDManager.Instance.helmetCondensationMaterial;
                    originalMaterialStored = true;
                    KLogger.Debug("KHelmetCondensation: Stored original helmet condensation material");
                }

                if (useCustomMaterial)
                {
                    if (customHelmetCondensationMaterial != null && originalMaterialStored)
                    {
                        ApplyCustomHelmetCondensationMaterial();
                        KLogger.Debug($"Custom helmet condensation material applied.");
                    }
                    else
                    {
                        KLogger.Warning("Custom material is not set, using default.");
                    }
                }
                KLogger.Debug("KHelmetCondensation: Helmet Condensation is enabled.");
                Update();
            }
            else
            {
                KLogger.Info($"Helmet Condensation is disabled.");
            }
        }

        void OnDisable()
        {
            if (HUDManager.Instance != null)
            {
                KLogger.Info($"Helmet Condensation is disabled.");
                // Restore the original material when disabled
                if (originalMaterialStored)
                {
                    HUDManager.Instance.helmetCondensationMaterial = originalHelmetCondensationMaterial;
                    KLogger.Debug($"Restored original helmet condensation material.");
                }
            }
        }

        void Update()
        {
            if (HUDManager.Instance != null && TimeOfDay.Instance.insideLighting == false)
            {
                float lookAngle = Vector3.Angle(GameNetworkManager.Instance.localPlayerController.gameplayCamera.transform.forward, Vector3.up);
                if (lookAngle < 45f)
                {
                    HUDManager.Instance.increaseHelmetCondensation = true;
                }
            }
        }

        public void ApplyCustomHelmetCondensationMaterial()
        {
            if (HUDManager.Instance != null && customHelmetCondensationMaterial != null)
            {
                // Make sure we have the original stored before changing it
                if (!originalMaterialStored)
                {
                    originalHelmetCondensationMaterial = HUDManager.Instance.helmetCondensationMaterial;
                    originalMaterialStored = true;
                    KLogger.Debug("Stored original helmet condensation material before applying custom one.");
                }

                HUDManager.Instance.helmetCondensationMaterial = customHelmetCondensationMaterial;
                KLogger.Debug("Applied custom helmet condensation material.");
            }
            else
            {
                KLogger.Warning("Cannot apply custom helmet condensation material.");
            }
        }
    }
    #endregion
}
