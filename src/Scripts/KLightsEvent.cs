/*
 * Drives facility lighting through RoundManager: flickering, a delayed permanent power cut, a
 * staged Appy sequence that also shows the radiation warning, and restoring power. On enable it
 * caches the enemy type named "RadMech" from the nest spawn objects in the scene. It can then
 * spawn those enemies, and runs the one event chosen in the inspector if triggerOnEnable is set.
 * The power-off and Appy paths run as coroutines on this component, so they stop if its GameObject
 * is deactivated or destroyed mid-sequence. Spawning happens only on the server once the cache is
 * filled, and both routines can end by invoking JLL apparatus triggers and afterLightEvents.
 */
using System.Collections;
using GameNetcodeStuff;
using JLL.Components;
using UnityEngine;
using UnityEngine.Events;

namespace BrireVio.Scripts;

public class KLightsEvent : MonoBehaviour
{
    private const bool skipIfAlreadyPoweredOff = true;

    /// <summary>
    /// Set in OnEnable from the nest objects. The loop never breaks, so the last nest named
    /// "RadMech" wins. It is never reset, so a type cached on an earlier enable survives a later
    /// scan that finds none. While it is null, every spawn path is skipped.
    /// </summary>
    private EnemyType radMechEnemyType;

    [Header("Lights Event")]
    [Space(3)]

    [Tooltip("Trigger the selected event when this gameobject is enabled.")]
    [SerializeField]
    private bool triggerOnEnable;

    /// <summary>
    /// Read only by OnEnable when triggerOnEnable is true. The public Trigger methods can still be
    /// called directly at any time, for example from other UnityEvents.
    /// </summary>
    [Tooltip("Select the event to trigger.")]
    [SerializeField]
    private OnEnableTrigger LightEvent;



    [Header("Run after light events")]

    [Tooltip("If true, the specified Event will be triggered after the light events.")]
    [SerializeField]
    private bool triggerAfterLightEvents;

    /// <summary>
    /// Fired only when triggerAfterLightEvents is true, and only by the flicker, power-off and Appy
    /// paths; TriggerPowerBackOn never fires it. For flicker it runs at once. For the coroutines it
    /// runs at their end: 2.5 s after a power-off trigger and 4.25 s (1 + 2.5 + 0.75) after an Appy
    /// trigger.
    /// </summary>
    [Tooltip("Event to trigger after the light events.")]
    public UnityEvent afterLightEvents;

    public enum OnEnableTrigger
    {
        FlickerLights,
        PermanentPowerOff,
        AppyEvent,
        PowerBackOn
    }

    /// <summary>
    /// The RadMech type must be cached before awakeOldbirdsifEnabled runs. Otherwise awakeOldbirds
    /// finds it null and only logs a warning.
    /// </summary>
    private void OnEnable()
    {
        foreach (var nestObj in FindObjectsByType<EnemyAINestSpawnObject>(FindObjectsSortMode.None))
        {
            if (nestObj.enemyType != null && nestObj.enemyType.enemyName == "RadMech") radMechEnemyType = nestObj.enemyType;
        }
        awakeOldbirdsifEnabled();

        if (!triggerOnEnable) return;

        switch (LightEvent)
        {
            case OnEnableTrigger.FlickerLights:
                TriggerFlickerLights();
                break;

            case OnEnableTrigger.PermanentPowerOff:
                TriggerPermanentPowerOffEvent();
                break;

            case OnEnableTrigger.AppyEvent:
                TriggerAppyEvent();
                break;

            case OnEnableTrigger.PowerBackOn:
                TriggerPowerBackOn();
                break;
        }
    }

    public void TriggerFlickerLights()
    {
        if (RoundManager.Instance == null)
        {
            KLogger.Error("RoundManager.Instance is null. Cannot trigger Flicker Lights.");
            return;
        }

        RoundManager.Instance.FlickerLights();
        KLogger.Debug("Triggered Flicker Lights.");

        if (triggerAfterLightEvents) afterLightEvents?.Invoke();
    }

    public void TriggerPermanentPowerOffEvent()
    {
        if (RoundManager.Instance == null)
        {
            KLogger.Error("RoundManager.Instance is null. Cannot trigger Permanent Power Off.");
            return;
        }

        // Skips once power is marked permanently off, whether this class or other code set the
        // flag.
        if (RoundManager.Instance.powerOffPermanently)
        {
            KLogger.Warning("Permanent Power Off is already active. Skipping trigger.");
            return;
        }

        StartCoroutine(PermanentPowerOffRoutine());
        KLogger.Debug("Triggered Permanent Power Off.");
    }

    public void TriggerAppyEvent()
    {
        if (RoundManager.Instance == null)
        {
            KLogger.Error("RoundManager.Instance is null. Cannot trigger Appy Event.");
            return;
        }

        // Appy is refused under the same flag. After either routine completes, neither can run
        // again until TriggerPowerBackOn clears the flag.
        if (RoundManager.Instance.powerOffPermanently)
        {
            KLogger.Warning("Permanent Power Off is already active. Skipping Appy Event trigger.");
            return;
        }

        StartCoroutine(TriggerAppyEventRoutine());
        KLogger.Debug("Triggered Appy Event.");
    }

    public void TriggerPowerBackOn()
    {
        if (RoundManager.Instance == null)
        {
            KLogger.Error("RoundManager.Instance is null. Cannot trigger Power Back On.");
            return;
        }

        // Clearing the flag is what lets later power-off and Appy triggers through again;
        // SwitchPower(true) then restores the lights.
        RoundManager.Instance.powerOffPermanently = false;
        RoundManager.Instance.SwitchPower(true);
        KLogger.Debug("Triggered Power Back On.");
    }






    [Space(5)]
    [Header("JLL Appy Event")]
    [Space(3)]

    [Tooltip("Trigger the JLL appy event when Permanent Power Off or Appy Event is triggered. This will only work if JLL is installed.")]
    [SerializeField]
    private bool triggerJLLAppyEvent;





    [Header("Extra")]
    [Space(3)]

    [Tooltip("If true, the permanent power off will also wake the Oldbirds.")]
    [SerializeField]
    private bool permanentPowerOffActivatesOldbirds;

    [Tooltip("If true, the Oldbirds will be awoken when this gameobject is enabled.")]
    [SerializeField]
    public bool awakeOldbirdsIfEnabled;

    /// <summary>
    /// Runs from OnEnable after the RadMech type is cached, so enabling the object is enough to
    /// wake them when the flag is set.
    /// </summary>
    private void awakeOldbirdsifEnabled()
    {
        if (awakeOldbirdsIfEnabled) awakeOldbirds();
    }

    /// <summary>
    /// Spawns one RadMech for each nest object whose type matches the cached one, all at the first
    /// outside AI node's position. For example, three matching nests give three spawns at the same
    /// spot. On a client, or with no cached type, it only logs a warning.
    /// </summary>
    public void awakeOldbirds()
    {
        if (RoundManager.Instance == null)
        {
            KLogger.Error("RoundManager.Instance is null. Cannot awake Oldbirds.");
            return;
        }

        if (RoundManager.Instance.IsServer && radMechEnemyType != null)
        {
            foreach (var nestObj in FindObjectsByType<EnemyAINestSpawnObject>(FindObjectsSortMode.None))
            {
                if (nestObj.enemyType == radMechEnemyType)
                {
                    RoundManager.Instance.SpawnEnemyGameObject(RoundManager.Instance.outsideAINodes[0].transform.position, 0f, -1, radMechEnemyType);
                }
            }
        }
        else
        {
            KLogger.Warning("Not the server or radMechEnemyType is null. Cannot awake Oldbirds.");
        }
    }

    /// <summary>
    /// Flickers, waits 2.5 s, cuts power and marks it permanent. It then spawns RadMechs only if
    /// permanentPowerOffActivatesOldbirds is set, runs the optional JLL triggers, and finally fires
    /// afterLightEvents.
    /// </summary>
    private IEnumerator PermanentPowerOffRoutine()
    {
        RoundManager.Instance.FlickerLights();
        yield return new WaitForSeconds(2.5f);

        RoundManager.Instance.SwitchPower(false);
        RoundManager.Instance.powerOffPermanently = true;

        if (permanentPowerOffActivatesOldbirds && RoundManager.Instance.IsServer && radMechEnemyType != null)
        {
            foreach (var nestObj in FindObjectsByType<EnemyAINestSpawnObject>(FindObjectsSortMode.None))
            {
                if (nestObj.enemyType == radMechEnemyType)
                {
                    RoundManager.Instance.SpawnEnemyGameObject(RoundManager.Instance.outsideAINodes[0].transform.position, 0f, -1, radMechEnemyType);
                }
            }
        }

        // An exception from any JLL trigger is caught and logged here. That keeps afterLightEvents
        // reachable, but the remaining triggers in the list are skipped.
        if (triggerJLLAppyEvent)
        {
            try
            {
                if (JLevelEventTriggers.EventTriggers != null && JLevelEventTriggers.EventTriggers.Count > 0)
                {
                    for (int i = 0; i < JLevelEventTriggers.EventTriggers.Count; i++)
                    {
                        // Null entries in the list are skipped by the null-conditional call.
                        JLevelEventTriggers.EventTriggers[i]?.InvokeApparatus();
                    }
                    KLogger.Debug("Invoked JLL AppyEvent after PermanentPowerOff.");
                }
                else
                {
                    KLogger.Warning("JLevelEventTriggers.EventTriggers is null or empty; nothing to invoke.");
                }
            }
            catch (System.Exception ex)
            {
                KLogger.Error($"Exception while invoking JLL EventTriggers: {ex}");
            }
        }

        if (triggerAfterLightEvents) afterLightEvents?.Invoke();
    }

    /// <summary>
    /// Waits 1 s, flickers, waits 2.5 s, then cuts power permanently. After 0.75 s more it shows
    /// the radiation warning, spawns RadMechs on the server without checking
    /// permanentPowerOffActivatesOldbirds, runs the optional JLL triggers, and fires
    /// afterLightEvents.
    /// </summary>
    private IEnumerator TriggerAppyEventRoutine()
    {
        // Server only, with a 70% chance: Random.Range(0, 100) on ints yields 0–99, and 0–69 pass.
        // The minimum is only ever raised to 2, never lowered, so 0 becomes 2 while 3 stays 3.
        if (RoundManager.Instance.IsServer && Random.Range(0, 100) < 70)
        {
            if (RoundManager.Instance.minEnemiesToSpawn < 2)
            {
                RoundManager.Instance.minEnemiesToSpawn = 2;
            }
        }

        yield return new WaitForSeconds(1f);
        RoundManager.Instance.FlickerLights();
        yield return new WaitForSeconds(2.5f);

        RoundManager.Instance.SwitchPower(false);
        RoundManager.Instance.powerOffPermanently = true;

        yield return new WaitForSeconds(0.75f);
        HUDManager.Instance.RadiationWarningHUD();

        if (RoundManager.Instance.IsServer && radMechEnemyType != null)
        {
            foreach (var nestObj in FindObjectsByType<EnemyAINestSpawnObject>(FindObjectsSortMode.None))
            {
                if (nestObj.enemyType == radMechEnemyType)
                {
                    RoundManager.Instance.SpawnEnemyGameObject(RoundManager.Instance.outsideAINodes[0].transform.position, 0f, -1, radMechEnemyType);
                }
            }
        }

        if (triggerJLLAppyEvent)
        {
            try
            {
                if (JLevelEventTriggers.EventTriggers != null && JLevelEventTriggers.EventTriggers.Count > 0)
                {
                    for (int i = 0; i < JLevelEventTriggers.EventTriggers.Count; i++)
                    {
                        JLevelEventTriggers.EventTriggers[i]?.InvokeApparatus();
                    }
                    KLogger.Debug("Invoked JLLAppyEvent after AppyEvent.");
                    KLogger.Bravenix("Naming everything the same thing is a bad idea, but I did it anyway. JLLAppyEvent and AppyEvent are not the same thing, but they have the same name. This is a warning to future me.");
                }
                else
                {
                    KLogger.Warning("JLevelEventTriggers.EventTriggers is null or empty; nothing to invoke.");
                }
            }
            catch (System.Exception ex)
            {
                KLogger.Error($"Exception while invoking JLL EventTriggers: {ex}");
            }
        }

        if (triggerAfterLightEvents) afterLightEvents?.Invoke();
    }
}
