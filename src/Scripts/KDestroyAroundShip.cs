/*
 * Removes the object it is attached to during Awake if that object lies inside any of up to three
 * spheres. The spheres surround a fixed point meant for the landed ship, the main entrance and a
 * fire exit. Entrances are found by scanning every EntranceTeleport in the scene and telling them
 * apart by entranceId, where 0 marks the main entrance. The checks run only once, so the scene's
 * entrances must already exist when this object awakes.
 */
using BepInEx.Logging;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace BrireVio.Scripts
{
    internal class KDestroyAroundShip : MonoBehaviour
    {
        [Header("Destroy Around Ship")]
        [Space(5f)]

        [Tooltip("If Enabled, destroy objects around the designated point bellow")]
        public bool DestroyAroundShip = true;
        /// <summary>
        /// Compared against the object's world position, so this is a world-space point.
        /// </summary>
        [Tooltip("The position of the ship, can be customized to be any other center point.")]
        [SerializeField]
        public Vector3 CheckPosition = new Vector3(0, 0, -14); // exactly at the point where the ship sits when landed.
        [Tooltip("The distance from center where objects will be destroyed.")]
        [SerializeField]
        public int Distance = 16;
        [Tooltip("Shows a red sphere around the affected area")]
        [SerializeField]
        public bool ShowGizmo = true;

        [Header("Extra")]
        [Tooltip("If Enabled, destroy objects around the main entrance")]
        public bool DestroyAroundMainEntrance;
        [Tooltip("Distance from the main entrance where the object will be destroyed")]
        public int MainEntranceDistance = 16;
        [Tooltip("If Enabled, destroy objects around the fire exit")]
        public bool DestroyAroundFireExit;
        [Tooltip("Distance from the fire exit where the object will be destroyed")]
        public int FireExitDistance = 16;


        /// <summary>
        /// Only the ship sphere is drawn. The entrance radii have no gizmo.
        /// </summary>
        void OnDrawGizmos()
        {
            if (ShowGizmo)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawWireSphere(CheckPosition, Distance);  // sphere around ship position
            }
        }


        private static readonly ManualLogSource mls = BepInEx.Logging.Logger.CreateLogSource("KDestroyAroundShip");
        void Awake()
        {
             // Gathered once and shared by both entrance checks below.
             EntranceTeleport[] teleports = FindObjectsOfType<EntranceTeleport>();

            if (DestroyAroundShip) // default behaviour: destroy objects around the ship, it seems random but its predictable.
            {
                // The object must be strictly inside: with Distance 16, an object exactly 16 units
                // away is kept.
                if (Vector3.Distance(transform.position, CheckPosition) < Distance)
                {
                    // Unity defers the actual destruction to the end of the frame. The log below
                    // can therefore still read the name, and the entrance checks still run.
                    Destroy(gameObject);
                    KLogger.Debug($"KDestroyAroundShip: Destroyed {gameObject.name} because it was within {Distance} units of the designated point");
                }

            }
            if (DestroyAroundMainEntrance)
            {
                EntranceTeleport main = null;
                // Takes the first teleport with entranceId 0, in the order FindObjectsOfType
                // returns them.
                if (teleports != null && teleports.Length > 0)
                {
                    foreach (var e in teleports)
                    {
                        if (e == null)
                            continue;
                        try
                        {
                            // Each read is wrapped, so a teleport that throws while being read is
                            // skipped instead of ending the search.
                            if (e.entranceId == 0)
                            {
                                main = e;
                                break;
                            }
                        }
                        catch
                        {
                            continue;
                        }
                    }
                }

                if (main == null) // if no main entrance found, we log :3
                {
                    // Logged through Error at the ImportantOnly level, unlike the Debug detail
                    // that follows.
                    KLogger.Error("KDestroyAroundShip: No Main Entrance was found. Skipping.");
                    KLogger.Debug("KDestroyAroundShip: No EntranceTeleport with entranceId == 0 was found. Skipping DestroyAroundMainEntrance.");
                    KLogger.Bravenix("This should NOT happen by default on a moon that has a Main Entrance, please check or contact me.");
                }
                else
                {
                    Vector3 entrancePos = main.transform.position;
                    // Uses the same strict comparison as the ship check, against
                    // MainEntranceDistance.
                    if (Vector3.Distance(transform.position, entrancePos) < MainEntranceDistance)
                    {
                        Destroy(gameObject);
                        KLogger.Info($"KDestroyAroundShip: Destroyed {gameObject.name} because it was within {MainEntranceDistance} units of the main entrance");
                    }
                }
            }

            if (DestroyAroundFireExit) // destroy objects around the fire exits
            {
                EntranceTeleport fireExit = null;
                if (teleports != null && teleports.Length > 0)
                {
                    foreach (var e in teleports)
                    {
                        if (e == null)
                            continue;
                        try
                        {
                            // Any non-zero entranceId counts as a fire exit. Only the first one
                            // returned is measured, so with several fire exits the others get no
                            // clearance zone.
                            if (e.entranceId != 0) // not main entrances, and therefore, becoming a fireexit entrances.
                            {
                                fireExit = e;
                                break;
                            }
                        }
                        catch
                        {
                            continue;
                        }
                    }
                }

                if (fireExit == null) // if no fire exit found, we log :3
                {
                    KLogger.Warning("KDestroyAroundShip: No Fire Exit were found. Skipping.");
                    KLogger.Debug("KDestroyAroundShip: No EntranceTeleport with entranceId != 0 was found. Skipping DestroyAroundFireExit.");
                    KLogger.Bravenix("This is very unlikely to happen if there are Fire Exits on the moon, please check or contact me.");
                }
                else
                {
                    Vector3 firepos = fireExit.transform.position;
                    // Uses FireExitDistance, which is independent of the ship and main entrance
                    // radii.
                    if (Vector3.Distance(transform.position, firepos) < FireExitDistance)
                    {
                        Destroy(gameObject);
                        KLogger.Info($"KDestroyAroundShip: Destroyed {gameObject.name} because it was within {FireExitDistance} units of a fire exit");
                    }
                }
            }
        }
    }
}
