/*
 * Reproduces three weather effects on a moon scene when the component is enabled: it raises the
 * round's minimum enemy spawn counts, raises a chosen object like rising flood water, and switches
 * on the scene's stormy object. Each effect reads its numbers through GetWeatherVariable and
 * GetWeatherVariable2, which pull from inspector values, from the current weather's variables, or
 * from the level's random-weather table. OnEnable does the one-time setup and subscribes
 * OnGlobalTimeSync, which stores a time-based height offset in customFloodLevelOffset. Update then
 * eases the object toward the base height plus that offset and fades the flood audio. OnDisable
 * unsubscribes, zeroes the shared state and lowers the object.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using BrireVio;
using BrireVio.Scripts;
using LethalLevelLoader;
using UnityEngine;

namespace BrireVio.Scripts;
/// <summary>
/// The eclipse and stormy flags are read only in OnEnable, so changing them later has no effect
/// until the component is enabled again; EnableCustomFlooded is also checked every frame in Update.
/// </summary>
internal class KWeatherExtras : MonoBehaviour
{

    /// <summary>
    /// Chooses how variableModifierValue combines with the eclipse base value in
    /// ApplyVariableModifier.
    /// </summary>
    public enum VariableMath
    {
    Add,
        Multiply
    }

    [Header("Weather Events")]

    [Space(5f)]
    [Header("Eclipse-like Weather event")]

    [Space(3f)]
    [Tooltip("When enabled, will mimic an eclipse-like extra enemy spawning.")]
    public bool EnableCustomEclipse;

    /// <summary>
    /// Only the eclipse spawn count goes through the modifier; the flood values are used exactly as
    /// read.
    /// </summary>
    [Space(3f)]
    [Tooltip("When enabled, will apply a math operation to the weather variable value.")]
    public bool useVariableModifier;

    /// <summary>
    /// Picks where GetWeatherVariable and GetWeatherVariable2 read from: Custom uses
    /// customWeatherVariable1 and customWeatherVariable2, WeatherRegistry uses TimeOfDay's current
    /// weather variables, and the other four look up that weather type's entry in the current
    /// level's randomWeathers.
    /// </summary>
    public enum WeatherVariablesValues
    {
        Custom,
        WeatherRegistry,
        Eclipsed,
        Foggy,
        Flooded,
        Stormy
    }

    /// <summary>
    /// With the default Eclipsed source, a level that has no Eclipsed entry in randomWeathers sets
    /// both spawn minimums to 0.
    /// </summary>
    [Tooltip("The moon's weather variable value used for the extra enemy spawns. WeatherRegistry uses the one set on WeatherRegistry's custom weather options or by default the current weather's variables.")]
    public WeatherVariablesValues weatherVariablesValuesCustomEclipse = WeatherVariablesValues.Eclipsed;

    [Tooltip("The math operation to apply to the weather variable value.")]
    public VariableMath variableModifier = VariableMath.Multiply;

    /// <summary>
    /// Used as a float for Multiply but truncated toward zero for Add, so 2.9 adds only 2.
    /// </summary>
    [Tooltip("The value used by the modifier (added or multiplied).")]
    public float variableModifierValue = 1f;

    [Space(5f)]
    [Header("Flooded-like Weather object")]

    [Space(3f)]
    [Tooltip("When enabled, will mimic the flooded behaviour on a certain gameobject.")]
    public bool EnableCustomFlooded;

    /// <summary>
    /// Its position is set in world space with x and z at 0, so only its height carries meaning.
    /// </summary>
    [Tooltip("The gameobject that will be moved when the flooded weather is enabled.")]
    public GameObject objectToMoveFlooded;

    /// <summary>
    /// When left empty, EnsureCustomFloodedAudio creates it at runtime; Update then moves it above
    /// the water under the local player and fades its volume.
    /// </summary>
    [Tooltip("The audio source for the custom flooded weather.")]
    public AudioSource customFloodedAudio;

    /// <summary>
    /// Drives both the base height (variable 1) and the scale of the time-based rise (variable 2).
    /// </summary>
    [Tooltip("The moon's weather variables values used for the gameobjects movement. WeatherRegistry uses the one set on WeatherRegistry's custom weather options or by default the current weather's variables.")]
    public WeatherVariablesValues weatherVariablesValuesCustomFlooded = WeatherVariablesValues.Flooded;

    /// <summary>
    /// Extra height above weatherVariable1, written by OnGlobalTimeSync and read by Update each
    /// frame; OnDisable resets it to 0.
    /// </summary>
    private float customFloodLevelOffset = 0f;

    [Space(5f)]
    [Header("Stormy Lightnings")]

    [Space(5f)]
    [Tooltip("When enabled, will enable lightnings.")]
    public bool EnableCustomStormy;
    /// <summary>
    /// Hierarchy path passed to GameObject.Find in InvokeStormyLightnings.
    /// </summary>
    private string stormyObjectName = "Systems/GameSystems/TimeAndWeather/Stormy";

    [Space(3f)]
    [Header("Custom Variables")]

    [Tooltip("Weather variable 1 used on the Custom option.")]
    public int customWeatherVariable1 = 0;

    /// <summary>
    /// Both custom values must be zero or more; a negative value makes the getters log an error and
    /// return 0.
    /// </summary>
    [Tooltip("Weather variable 2 used on the Custom option.")]
    public int customWeatherVariable2 = 0;

    /// <summary>
    /// Builds a dictionary from the level's randomWeathers keyed by weather type and returns that
    /// entry's two variables, or (0, 0) when the level has no entry for the type. For example, a
    /// level listing Flooded with variables (-5, 10) returns (-5, 10) for Flooded and (0, 0) for
    /// Stormy. Two entries with the same weather type make ToDictionary throw.
    /// </summary>
    public static (int, int) GetWeatherValuesForLevel(SelectableLevel level, LevelWeatherType levelWeatherType)
    {
        var dictionary = level.randomWeathers.ToDictionary(randomWeather => randomWeather.weatherType, randomWeather => (randomWeather.weatherVariable, randomWeather.weatherVariable2));

        if (!dictionary.ContainsKey(levelWeatherType))
        {
            return (0,0);
        }
        return dictionary[levelWeatherType];
    }

    /// <summary>
    /// Runs the enabled effects in the order eclipse, flood, storm. A single catch wraps all three,
    /// so an exception in an earlier effect skips the later ones for this enable.
    /// </summary>
    private void OnEnable()
    {
        try
        {
            // ECLIPSE-LIKE WEATHER
            if (
                EnableCustomEclipse
            )
            {
                int weatherVariable1 = GetWeatherVariable(weatherVariablesValuesCustomEclipse);
                KLogger.Info($"KWeatherExtras: Custom Eclipse enabled. weatherVariable1 gathered from {weatherVariablesValuesCustomEclipse} = {weatherVariable1}");

                int modifiedValue = weatherVariable1;

                if ( useVariableModifier )
                {
                    modifiedValue = ApplyVariableModifier(weatherVariable1, variableModifier, variableModifierValue);
                    KLogger.Debug($"KWeatherExtras: Applying modifier {variableModifier} {variableModifierValue} to the base value {weatherVariable1}. Total = {modifiedValue}");
                }
                else 
                {
                    KLogger.Debug($"KWeatherExtras: No variable modifier used. value={weatherVariable1}");
                }
                // Writes the same count to both the outside and the inside minimum; for example,
                // base 3 with Multiply 1.5 gives 4.5, truncated to 4 for both.
                RoundManager.Instance.minOutsideEnemiesToSpawn = modifiedValue;
                RoundManager.Instance.minEnemiesToSpawn = modifiedValue;
                KLogger.Debug($"KWeatherExtras: Outside enemies to spawn set to {modifiedValue}");
                KLogger.Debug($"KWeatherExtras: Inside enemies to spawn set to {modifiedValue}");
            }

            // FLOODED-LIKE WEATHER
            if (
                EnableCustomFlooded && objectToMoveFlooded == null
            )
            {
                // A missing target only logs: the snap, the time-sync subscription and the audio
                // creation are skipped, and Update also returns early every frame.
                KLogger.Error("KWeatherExtras: Custom Flooded is enabled but the GameObject to move is missing! Please assign a GameObject.");
            }
            else if (
                EnableCustomFlooded
            )
            {
                // Both values are read here once for logging; Update reads them again each frame.
                int weatherVariable1 = GetWeatherVariable(weatherVariablesValuesCustomFlooded);
                int weatherVariable2 = GetWeatherVariable2(weatherVariablesValuesCustomFlooded);

                KLogger.Info($"KWeatherExtras: Custom Flooded enabled. weatherVariable1 gathered from {weatherVariablesValuesCustomFlooded} = {weatherVariable1}");
                KLogger.Info($"KWeatherExtras: Custom Flooded enabled. weatherVariable2 gathered from {weatherVariablesValuesCustomFlooded} = {weatherVariable2}");

                if (TimeOfDay.Instance != null)
                {
                    // Snaps the object to the base height before the per-frame easing starts, so
                    // it does not creep up slowly from wherever it sat. Without TimeOfDay neither
                    // the snap nor the subscription happens, and the offset stays 0.
                    objectToMoveFlooded.transform.position = new Vector3(0f, weatherVariable1, 0f);
                    // OnDisable removes this listener; enabling the component again adds it once
                    // more.
                    TimeOfDay.Instance.onTimeSync.AddListener(OnGlobalTimeSync);
                }

                if (customFloodedAudio == null)
                {
                    // The target was checked for null above, so EnsureCustomFloodedAudio does not
                    // return early here, and the following logs can read customFloodedAudio.
                    EnsureCustomFloodedAudio();
                    KLogger.Warning($"KWeatherExtras: Custom AudioSource is missing! Created {customFloodedAudio}");
                    KLogger.Debug($"KWeatherExtras: Created {customFloodedAudio.gameObject.name} in {customFloodedAudio.transform.position}.");
                    KLogger.Bravenix("KWeatherExtras: It automatically created an empty AudioSource for it to not error. PLEASE add a custom one to ensure that it works correctly.");
                }
            }

            // StormyLightnings
            if (
                EnableCustomStormy
            )
            {
                KLogger.Info($"KWeatherExtras: Custom Stormy enabled. Enabling lightnings.");

                if ( TimeOfDay.Instance != null )
                {
                    // Runs only when TimeOfDay exists, even though activation itself just looks
                    // the object up by its path.
                    InvokeStormyLightnings();
                }
            }
        }
        catch (Exception ex)
        {
            KLogger.Error($"KWeatherExtras: Error trying to enable - {ex}");
        }
    }

    /// <summary>
    /// Reuses an object named after the flood target plus "_FloodAudio", searched among the
    /// children of the target's parent or, when there is no parent, across the scene, so repeated
    /// enables do not stack duplicates; otherwise it creates one beside the target. The source
    /// loops, is fully 3D and starts silent so that Update can fade it in.
    /// </summary>
    private void EnsureCustomFloodedAudio()
    {
        if (objectToMoveFlooded == null)
        {
            return;
        }

        var parent = objectToMoveFlooded.transform.parent;
        string audioName = objectToMoveFlooded.name + "_FloodAudio";

        Transform existing = parent != null
            ? parent.Find(audioName)
            : GameObject.Find(audioName)?.transform;

        GameObject audioObj;
        if (existing != null)
        {
            audioObj = existing.gameObject;
        }
        else
        {
            audioObj = new GameObject(audioName);
            if (parent != null)
            {
                audioObj.transform.SetParent(parent);
            }

            audioObj.transform.position = objectToMoveFlooded.transform.position;
        }

        AudioSource src = audioObj.GetComponent<AudioSource>() ?? audioObj.AddComponent<AudioSource>();
        src.playOnAwake = false;
        src.loop = true;
        src.spatialBlend = 1f;
        src.volume = 0f;
        customFloodedAudio = src;
    }

    /// <summary>
    /// Returns 0 instead of a negative result, but only checks when the modifier is negative;
    /// positive modifiers pass through without any clamp.
    /// </summary>
    private int ApplyVariableModifier(int baseValue, VariableMath math, float modifier)
    {
        switch (math)
        {
            case VariableMath.Add:
                // Add truncates the modifier first: base 3 with -4.7 becomes 3 + (-4) = -1, which
                // is clamped to 0, while base 5 with -4.7 gives 1.
                if (modifier < 0 && baseValue + (int)modifier < 0)
                {
                    KLogger.Warning($"KWeatherExtras: Applying modifier {math} {modifier} would result in a negative value. Clamping to 0.");
                    return 0;
                }
                return baseValue + (int)modifier;
            case VariableMath.Multiply:
                // Multiply truncates the product: base 3 with 1.5 gives 4.5, returned as 4; base 0
                // with a negative modifier gives 0 without the warning.
                if (modifier < 0 && baseValue * modifier < 0)
                {
                    KLogger.Warning($"KWeatherExtras: Applying modifier {math} {modifier} would result in a negative value. Clamping to 0.");
                    return 0;
                }
                return (int)(baseValue * modifier);
            default:
                return baseValue; // Return base value if math operation is not recognized
        }
    }

    /// <summary>
    /// Public and callable outside OnEnable; it only activates the object found at stormyObjectName
    /// and logs a warning when none is found.
    /// </summary>
    public void InvokeStormyLightnings()
    {
        GameObject stormyObject = GameObject.Find(stormyObjectName);
        if (stormyObject == null)
        {
            KLogger.Warning("KWeatherExtras: No GameObject named '" + stormyObjectName + "' found.");
        }
        else
        {
            stormyObject.SetActive(true);
            KLogger.Debug("KWeatherExtras: Invoked Lightnings.");
        }
    }

    /// <summary>
    /// Each level-backed case needs both TimeOfDay.Instance and its currentLevel, and returns 0
    /// with an error when either is missing. A level that simply has no entry for that weather type
    /// also yields 0, through GetWeatherValuesForLevel, but without any log.
    /// </summary>
    private int GetWeatherVariable(WeatherVariablesValues source)
    {
        switch (source)
        {
            case WeatherVariablesValues.WeatherRegistry:
                if (TimeOfDay.Instance != null)
                {
                    try
                    {
                        // The current weather variable is truncated toward zero, so 7.9 becomes 7.
                        return (int)TimeOfDay.Instance.currentWeatherVariable;
                    }
                    catch (Exception ex)
                    {
                        KLogger.Error($"KWeatherExtras: Error obtaining WeatherVariable - {ex}");
                        return 0;
                    }
                }
                else
                {
                    KLogger.Warning("KWeatherExtras: TimeOfDay.Instance is null. Returning 0 as default value.");
                    return 0; // Default value if TimeOfDay.Instance is null
                }

            case WeatherVariablesValues.Custom:
                // Custom still requires TimeOfDay.Instance; a missing TimeOfDay or a negative
                // inspector value returns 0 with an error.
                if (TimeOfDay.Instance != null && customWeatherVariable1 >= 0)
                {
                    return customWeatherVariable1;
                }
                KLogger.Error("KWeatherExtras: Error obtaining Custom WeatherVariable 1 or it is negative, defaulting to 0.");
                return 0; // Default value if custom weather variables are null or negative

            case WeatherVariablesValues.Eclipsed:
                if (TimeOfDay.Instance != null && TimeOfDay.Instance.currentLevel != null)
                {
                    var (weatherVariable1, _) = GetWeatherValuesForLevel(TimeOfDay.Instance.currentLevel, LevelWeatherType.Eclipsed);
                    return weatherVariable1;
                }
                KLogger.Error("KWeatherExtras: Error obtaining Eclipsed WeatherVariable 1, defaulting to 0.");
                return 0;

            case WeatherVariablesValues.Foggy:
                if (TimeOfDay.Instance != null && TimeOfDay.Instance.currentLevel != null)
                {
                    var (weatherVariable1, _) = GetWeatherValuesForLevel(TimeOfDay.Instance.currentLevel, LevelWeatherType.Foggy);
                    return weatherVariable1;
                }
                KLogger.Error("KWeatherExtras: Error obtaining Foggy WeatherVariable 1, defaulting to 0.");
                return 0;

            case WeatherVariablesValues.Flooded:
                if (TimeOfDay.Instance != null && TimeOfDay.Instance.currentLevel != null)
                {
                    var (weatherVariable1, _) = GetWeatherValuesForLevel(TimeOfDay.Instance.currentLevel, LevelWeatherType.Flooded);
                    return weatherVariable1;
                }
                KLogger.Error("KWeatherExtras: Error obtaining Flooded WeatherVariable 1, defaulting to 0.");
                return 0;

            case WeatherVariablesValues.Stormy:
                if (TimeOfDay.Instance != null && TimeOfDay.Instance.currentLevel != null)
                {
                    var (weatherVariable1, _) = GetWeatherValuesForLevel(TimeOfDay.Instance.currentLevel, LevelWeatherType.Stormy);
                    return weatherVariable1;
                }
                KLogger.Error("KWeatherExtras: Error obtaining Stormy WeatherVariable 1, defaulting to 0.");
                return 0;

            default:
                return (int)source;
        }
    }

    /// <summary>
    /// Mirrors GetWeatherVariable but returns the second variable of each source, which the flood
    /// uses to scale its time-based rise.
    /// </summary>
    private int GetWeatherVariable2(WeatherVariablesValues source)
    {
        switch (source)
        {
            case WeatherVariablesValues.WeatherRegistry:
                if (TimeOfDay.Instance != null)
                {
                    try
                    {
                        return (int)TimeOfDay.Instance.currentWeatherVariable2;
                    }
                    catch (Exception ex)
                    {
                        KLogger.Error($"KWeatherExtras: Error obtaining WeatherVariable2 - {ex}");
                        return 0;
                    }
                }
                else
                {
                    KLogger.Error($"KWeatherExtras: TimeOfDay.Instance is null. Returning 0 as default value.");
                    return 0; // Default value if TimeOfDay.Instance is null
                }

            case WeatherVariablesValues.Custom:
                if (TimeOfDay.Instance != null && customWeatherVariable2 >= 0)
                {
                    return customWeatherVariable2;
                }
                KLogger.Error("KWeatherExtras: Error obtaining Custom WeatherVariable 2 or it is negative, defaulting to 0.");
                return 0; // Default value if custom weather variables are null or negative

            case WeatherVariablesValues.Eclipsed:
                if (TimeOfDay.Instance != null && TimeOfDay.Instance.currentLevel != null)
                {
                    var (_, weatherVariable2) = GetWeatherValuesForLevel(TimeOfDay.Instance.currentLevel, LevelWeatherType.Eclipsed);
                    return weatherVariable2;
                }
                KLogger.Error("KWeatherExtras: Error obtaining Eclipsed WeatherVariable 2, defaulting to 0.");
                return 0;

            case WeatherVariablesValues.Foggy:
                if (TimeOfDay.Instance != null && TimeOfDay.Instance.currentLevel != null)
                {
                    var (_, weatherVariable2) = GetWeatherValuesForLevel(TimeOfDay.Instance.currentLevel, LevelWeatherType.Foggy);
                    return weatherVariable2;
                }
                KLogger.Error("KWeatherExtras: Error obtaining WeatherVariable2.");
                return 0;

            case WeatherVariablesValues.Flooded:
                if (TimeOfDay.Instance != null && TimeOfDay.Instance.currentLevel != null)
                {
                    var (_, weatherVariable2) = GetWeatherValuesForLevel(TimeOfDay.Instance.currentLevel, LevelWeatherType.Flooded);
                    return weatherVariable2;
                }
                KLogger.Error("KWeatherExtras: Error obtaining Flooded WeatherVariable 2, defaulting to 0.");
                return 0;

            case WeatherVariablesValues.Stormy:
                if (TimeOfDay.Instance != null && TimeOfDay.Instance.currentLevel != null)
                {
                    var (_, weatherVariable2) = GetWeatherValuesForLevel(TimeOfDay.Instance.currentLevel, LevelWeatherType.Stormy);
                    return weatherVariable2;
                }
                KLogger.Error("KWeatherExtras: Error obtaining Stormy WeatherVariable 2, defaulting to 0.");
                return 0;

            default:
                return (int)source;
        }
    }

    /// <summary>
    /// Undoes the runtime flood state so that a later OnEnable starts from silent audio, a zero
    /// offset and no time-sync listener, with the object lowered to y -50.
    /// </summary>
    private void OnDisable()
    {
        // --- Reset defaults/config ---
        if (customFloodedAudio != null) customFloodedAudio.volume = 0f;
        customFloodLevelOffset = 0f;

        // --- Remove event listeners ---
        if (TimeOfDay.Instance != null)
        {
            // Without this removal the listener would keep rewriting the offset while the
            // component is disabled, and the next enable would add a second copy.
            TimeOfDay.Instance.onTimeSync.RemoveListener(OnGlobalTimeSync);
        }

        // -- Revert object back after moving --
        if (EnableCustomFlooded && objectToMoveFlooded != null) objectToMoveFlooded.transform.position = new Vector3(0f, -50f, 0f); // Move back underground
    }

    /// <summary>
    /// Called on each time sync from TimeOfDay. It sets the offset to globalTime / 1080, clamped to
    /// 0..100, times the second flood variable; for example, globalTime 540 with a variable 2 of 4
    /// gives 0.5 * 4 = 2 units above the base height.
    /// </summary>
    void OnGlobalTimeSync()
    {
        int weatherVariable2 = GetWeatherVariable2(weatherVariablesValuesCustomFlooded);

        customFloodLevelOffset = Mathf.Clamp(TimeOfDay.Instance.globalTime / 1080f, 0f, 100f) * weatherVariable2;
    }

    /// <summary>
    /// Reads both variables again every frame, so changes to the source values apply live; it
    /// returns before moving anything when TimeOfDay is missing.
    /// </summary>
    void Update()
    {
        if (!EnableCustomFlooded || objectToMoveFlooded == null) return;

        int weatherVariable1 = GetWeatherVariable(weatherVariablesValuesCustomFlooded);
        int weatherVariable2 = GetWeatherVariable2(weatherVariablesValuesCustomFlooded);

        // After this check the object eases toward height weatherVariable1 +
        // customFloodLevelOffset at 0.5 units per second; for example, going from y -50 to a
        // target of 2 takes about 104 seconds.
        if (TimeOfDay.Instance == null)
        {
            return;
        }

        // CustomFlooded
        objectToMoveFlooded.transform.position = Vector3.MoveTowards(objectToMoveFlooded.transform.position, new Vector3(0f, weatherVariable1, 0f) + Vector3.up * customFloodLevelOffset, 0.5f * Time.deltaTime);

        // Proximity audio like original Flooded
        if (customFloodedAudio == null)
        {
            KLogger.Warning("KWeatherExtras: customFloodedAudio is null. Ensure that the AudioSource is assigned or created.");
            return;  // Don't proceed if there's no audio source
        }

        // Inside the facility the flood sound is cut at once instead of fading.
        if (GameNetworkManager.Instance.localPlayerController.isInsideFactory)
        {
            customFloodedAudio.volume = 0f;
            return;
        }

        // Keeps the sound directly above the water under the local player, 3 units over the
        // surface, so only the water's height changes its distance.
        this.customFloodedAudio.transform.position = new Vector3(GameNetworkManager.Instance.localPlayerController.transform.position.x, objectToMoveFlooded.transform.position.y + 3f, GameNetworkManager.Instance.localPlayerController.transform.position.z);
        // Any collider in the room and default mask between the camera and the sound fades it
        // toward 0, and a clear line fades it toward full volume. Lerping by 0.5 * deltaTime each
        // frame closes roughly 40% of the remaining gap per second.
        if (Physics.Linecast(GameNetworkManager.Instance.localPlayerController.gameplayCamera.transform.position, this.customFloodedAudio.transform.position, StartOfRound.Instance.collidersAndRoomMaskAndDefault, QueryTriggerInteraction.Ignore))
        {
            customFloodedAudio.volume = Mathf.Lerp(this.customFloodedAudio.volume, 0f, 0.5f * Time.deltaTime);
            return;
        }
        customFloodedAudio.volume = Mathf.Lerp(this.customFloodedAudio.volume, 1f, 0.5f * Time.deltaTime);
    }

}
