/*
 * Turns on the HUD's helmet condensation whenever the local player is outdoors and looking steeply
 * upward. It can also swap in a custom condensation material while the component is enabled. The
 * HUD's original material is captured once, in Awake or at the first later chance, and is put back
 * in OnDisable.
 */
using UnityEngine;

namespace BrireVio.Scripts
{
    internal class KHelmetCondensation : MonoBehaviour
    {
        /// <summary>
        /// This field only gates the setup in OnEnable. Update runs while the component is enabled,
        /// whatever this field holds.
        /// </summary>
        [Header("Helmet Condensation")]
        [Space(5f)]
        [Tooltip("When enabled, helmet condensation will be turned on when looking up.")]
        public bool onEnable;


        /// <summary>
        /// The next two fields are hidden from the inspector, so they are set only from serialized
        /// data or by code.
        /// </summary>
        [Space(3f)]

        [Tooltip("When enabled, if there's a custom material set up it will apply it.")]
        [HideInInspector]
        public bool useCustomMaterial = false;

        [Tooltip("The custom material to use for the helmet condensation effect, if there's none, the default material will be used.")]
        [HideInInspector]
        public Material customHelmetCondensationMaterial;

        private Material originalHelmetCondensationMaterial;
        /// <summary>
        /// Prevents a second capture, which would record a custom material as the original.
        /// </summary>
        private bool originalMaterialStored = false;

        public void Awake()
        {

            if(HUDManager.Instance != null)
            {
                originalHelmetCondensationMaterial = HUDManager.Instance.helmetCondensationMaterial;
                originalMaterialStored = true;
                KLogger.Debug("KHelmetCondensation: Stored original helmet condensation material");
            }
        }

        public void OnEnable()
        {
            if (onEnable)
            {
                if(!originalMaterialStored && HUDManager.Instance != null)
                {
                    originalHelmetCondensationMaterial = HUDManager.Instance.helmetCondensationMaterial;
                    originalMaterialStored = true;
                    KLogger.Debug("KHelmetCondensation: Stored original helmet condensation material");
                }
                if(useCustomMaterial)
                {
                    if (customHelmetCondensationMaterial != null && originalMaterialStored)
                    {
                        ApplyCustomHelmetCondensationMaterial();
                        KLogger.Debug("Custom helmet condensation material applied.");
                    }
                    else
                    {
                        KLogger.Warning("Custom material is not set, using default.");
                    }
                }
                KLogger.Debug("KHelmetCondensation: Helmet Condensation is enabled.");
                // Runs the condensation check once as soon as the component is enabled.
                Update();
            }
            else{
                KLogger.Info("Helmet Condensation is disabled.");
            }
        }

        private void OnDisable()
        {
            if (HUDManager.Instance != null)
            {
                KLogger.Info("Helmet Condensation is disabled.");
                if (originalMaterialStored)
                {
                    // Restored whether or not a custom material was applied.
                    HUDManager.Instance.helmetCondensationMaterial = originalHelmetCondensationMaterial;
                    KLogger.Debug("Restored original helmet condensation material.");
                }
            }
        }

        void Update()
        {
            // Needs the HUD, outdoor lighting and a camera within 45 degrees of straight up. A
            // camera pitched 50 degrees above the horizon is 40 degrees from up and qualifies.
            if (!(HUDManager.Instance != null &&
                  !TimeOfDay.Instance.insideLighting &&
                  Vector3.Angle(GameNetworkManager.Instance.localPlayerController.gameplayCamera.transform.forward, Vector3.up) < 45f))
            {
                return;
            }

            // Only ever set to true here. This component never resets the flag.
            HUDManager.Instance.increaseHelmetCondensation = true;
        }

        public void ApplyCustomHelmetCondensationMaterial()
        {
            if (HUDManager.Instance != null && customHelmetCondensationMaterial != null)
            {
                // Stores the original first if this is called before Awake or OnEnable could
                // capture it.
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

}
