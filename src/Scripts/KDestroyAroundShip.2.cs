using UnityEngine;
using BepInEx.Logging;

namespace BrireVio.Scripts
{
    #region KDestroyAroundShip
    internal class KDestroyAroundShip : MonoBehaviour
    {
        private static readonly ManualLogSource mls = BepInEx.Logging.Logger.CreateLogSource("KDestroyAroundShip");

        [Header("Destroy Around Ship")]
        [Space(5)]
        [Tooltip("If Enabled, destroy objects around the designated point bellow")]
        public bool DestroyAroundShip = true;

        [Tooltip("The position of the ship, can be customized to be any other center point.")]
        [SerializeField]
        public Vector3 CheckPosition = new Vector3(0f, 0f, -14f);

        [Tooltip("The distance from center where objects will be destroyed.")]
        [SerializeField]
        public int Distance = 16;

        [Tooltip("Shows a red sphere around the affected area")]
        [SerializeField]
        public bool ShowGizmo = true;

        [Header("Extra")]
        [Tooltip("If Enabled, destroy objects around the main entrance")]
        public bool DestroyAroundMainEntrance = false;

        [Tooltip("Distance from the main entrance where the object will be destroyed")]
        public int MainEntranceDistance = 16;

        [Tooltip("If Enabled, destroy objects around the fire exit")]
        public bool DestroyAroundFireExit = false;

        [Tooltip("Distance from the fire exit where the object will be destroyed")]
        public int FireExitDistance = 16;

        private void OnDrawGizmos()
        {
            if (ShowGizmo)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawWireSphere(CheckPosition, Distance);
            }
        }

        private void Awake()
        {
            var entrances = FindObjectsOfType<EntranceTeleport>();

            // Destroy around position (ship)
            if (DestroyAroundShip && Vector3.Distance(transform.position, CheckPosition) < Distance)
            {
                Destroy(gameObject);
                KLogger.Debug($"KDestroyAroundShip: Destroyed {gameObject.name} because it was within {Distance} units of the designated point");
            }

            // Main Entrance
            if (DestroyAroundMainEntrance)
            {
                EntranceTeleport mainEntranceTele = null;

                if (entrances != null && entrances.Length > 0)
                {
                    foreach (var entrance in entrances)
                    {
                        if (entrance == null) continue;

                        try
                        {
                            if (entrance.entranceId == 0)
                            {
                                mainEntranceTele = entrance;
                                break;
                            }
                        }
                        catch
                        {
                        } // Ignore invalid/incomplete components
                    }
                }

                if (mainEntranceTele == null)
                {
                    // No main entrance found - log everywhere and skip main-entrance logic.
                    KLogger.Error("KDestroyAroundShip: No Main Entrance was found. Skipping.");
                    KLogger.Debug("KDestroyAroundShip: No EntranceTeleport with entranceId == 0 was found. Skipping DestroyAroundMainEntrance.");
                    KLogger.Bravenix("This should NOT happen by default on a moon that has a Main Entrance, please check or contact me.");
                }
                else
                {
                    Vector3 mainEntrancePos = mainEntranceTele.transform.position;

                    if (Vector3.Distance(transform.position, mainEntrancePos) < MainEntranceDistance)
                    {
                        Destroy(gameObject);
                        KLogger.Info($"KDestroyAroundShip: Destroyed {gameObject.name} because it was within {MainEntranceDistance} units of the main entrance");
                    }
                }
            }

            // Fire Exit
            if (DestroyAroundFireExit)
            {
                EntranceTeleport fireExitTele = null;

                if (entrances != null && entrances.Length > 0)
                {
                    foreach (var entrance in entrances)
                    {
                        if (entrance == null) continue;

                        try
                        {
                            if (entrance.entranceId != 0)
                            {
                                fireExitTele = entrance;
                                break;
                            }
                        }
                        catch
                        {
                        } // Ignore invalid/incomplete components
                    }
                }

                if (fireExitTele == null)
                {
                    // No fire exit found - log everywhere and skip fire-exit logic.
                    KLogger.Warning("KDestroyAroundShip: No Fire Exit were found. Skipping.");
                    KLogger.Debug("KDestroyAroundShip: No EntranceTeleport with entranceId != 0 was found. Skipping DestroyAroundFireExit.");
                    KLogger.Bravenix("This is very unlikely to happen if there are Fire Exits on the moon, please check or contact me.");
                    return;
                }

                Vector3 fireExitsPos = fireExitTele.transform.position;

                if (Vector3.Distance(transform.position, fireExitsPos) < FireExitDistance)
                {
                    Destroy(gameObject);
                    KLogger.Info($"KDestroyAroundShip: Destroyed {gameObject.name} because it was within {FireExitDistance} units of a fire exit");
                }
            }
        }
    }
    #endregion
}
