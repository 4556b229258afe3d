using BepInEx;
using BepInEx.Bootstrap;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrireVio.KenjisMoons
{
    // Supports OR across multiple mods: any one of the listed mods counts as loaded.
    public class KMProgressionItemCompat : MonoBehaviour
    {
        [Header("Progression Item")]
        public bool active = true;
        public bool destroy = true;

        public string[] progressionMods; // List of mod GUIDs to check against

        void Start()
        {
            bool anyModLoaded = IsAnyProgressionModLoaded();

            if (anyModLoaded == active)
            {
                return;
            }
            if (destroy)
            {
                Destroy(gameObject);
                return;
            }
            gameObject.SetActive(false);
        }

        private bool IsAnyProgressionModLoaded()
        {
            if (progressionMods == null)
            {
                return false;
            }

            // Check if any of the specified mods are loaded
            foreach (var plugin in Chainloader.PluginInfos.Values)
            {
                foreach (var modGuid in progressionMods)
                {
                    if (!string.IsNullOrWhiteSpace(modGuid) && string.Equals(plugin.Metadata.GUID, modGuid, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // If a mod is found, return true
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
