/*
 * Resolves inspector names to LethalLevelLoader content in Awake, then exposes two methods that
 * unlock a story log and a bestiary entry through HUDManager. Awake rewrites logID from the id
 * authored in the mod to the newStoryLogID assigned at registration. UnlockStoryLog therefore
 * sends the registered id only when called after Awake. All lookups use exact ordinal comparison,
 * so case and spacing must match.
 */
using LethalLevelLoader;
using UnityEngine;

namespace BrireVio.Scripts;

public class KLogUnlocker : MonoBehaviour
{
    [Header("Log Unlocker")]
    [Space(5)]
    [Header("StoryLog Unlocker")]
    public bool EnableStoryLogUnlocker = true;
    /// <summary>
    /// Starts as the authored id and is overwritten in Awake with the registered id. If no matching
    /// log is found, the authored value stays and is sent as-is.
    /// </summary>
    [Tooltip("The ID of the storylog that will be unlocked.")]
    public int logID;

    /// <summary>
    /// Compared against NumberlessPlanetName; the first level that matches is used.
    /// </summary>
    [Tooltip("The name of the moon (without the number) where the ExtendedStoryLog is registered.")]
    public string levelName;
    private ExtendedLevel level;

    [Header("Bestiary Entry Unlocker")]
    [Space(5)]

    [Tooltip("Enable this to ")]
    public bool EnableBestiaryEntryUnlocker = false;

    [Tooltip("The name of the enemy whose bestiary entry will be unlocked.")]
    public string enemyName;
    private ExtendedEnemyType enemy;

    public void Awake()
    {
        if (EnableStoryLogUnlocker)
        {
            foreach (ExtendedLevel potentialMatch in PatchedContent.ExtendedLevels)
            {
                if (string.Equals(levelName, potentialMatch.NumberlessPlanetName, System.StringComparison.Ordinal))
                {
                    KLogger.Debug("KLogUnlocker: Found level '" + levelName + "' in ExtendedLevels.");
                    level = potentialMatch;
                    break;
                }
            }

            if (level == null)
            {
                KLogger.Error("KLogUnlocker: Level '" + levelName + "' not found or missing.");
            }
            else
            {
                foreach (ExtendedStoryLog log in level.ExtendedMod.ExtendedStoryLogs)
                {
                    // A log counts only if it belongs to the same scene as the level's
                    // SelectableLevel and has the authored id. The first such log wins.
                    if (log.sceneName.Equals(level.SelectableLevel.sceneName, System.StringComparison.Ordinal) && logID == log.storyLogID)
                    {
                        KLogger.Debug($"KLogUnlocker: Found story log with ID {logID} in level '{levelName}'.");
                        logID = log.newStoryLogID;
                        break;
                    }
                }
            }
        }

        if (EnableBestiaryEntryUnlocker)
        {
            foreach (ExtendedEnemyType potentialMatch in PatchedContent.ExtendedEnemyTypes)
            {
                if (string.Equals(enemyName, potentialMatch.EnemyType.enemyName, System.StringComparison.Ordinal))
                {
                    KLogger.Debug($"KLogUnlocker: Found bestiary entry with ID {potentialMatch.EnemyID} in enemy '{enemyName}' in ExtendedEnemyTypes.");
                    enemy = potentialMatch;
                    break;
                }
            }

            if (enemy == null)
            {
                KLogger.Error("KLogUnlocker: Enemy '" + enemyName + "' not found or missing.");
                return;
            }
        }

    }

    public void UnlockStoryLog()
    {
        // Rejects zero or negative ids, so a field left at its default of 0 unlocks nothing.
        if (logID <= 0)
        {
            KLogger.Error("KLogUnlocker: Log ID is not set or invalid.");
            return;
        }
        HUDManager.Instance.GetNewStoryLogServerRpc(logID);
        KLogger.Debug($"KLogUnlocker: Log {logID} from {levelName} unlocked.");
    }

    public void UnlockBestiaryEntry()
    {
        // The enemy stays null when the bestiary unlocker is disabled or its name wasn't found in
        // Awake, so the call only logs an error.
        if (enemy == null || enemy.EnemyID < 0)
        {
            KLogger.Error("KLogUnlocker: Enemy name is not set or invalid. (" + enemyName + ")");
            return;
        }
        HUDManager.Instance.AttemptScanNewCreature(enemy.EnemyID);
        KLogger.Debug($"KLogUnlocker: Enemy '{enemyName}' Bestiary Entry with ID '{enemy.EnemyID}' unlocked.");
    }

}
