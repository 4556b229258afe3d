// Stand-in for the host game's own classes (global namespace and GameNetcodeStuff). Not the game's code: the
// managers and objects the plug-in reads and calls, each with only those members. Where the game would show
// the player something (HUD text, a spawned enemy, a stun), it prints one line instead.
using System;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Each manager sets its static Instance to itself in Awake, so a second manager of the same kind
/// replaces the first as Instance. TimeOfDay adds the frame time to globalTime and raises
/// onTimeSync once every frame, so anything listening to that event runs each frame. The two sight
/// checks use only distance and the angle from the forward direction: nothing between the two
/// points is tested, so a wall does not block sight.
/// </summary>
public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance;

    public Material helmetCondensationMaterial;
    public bool increaseHelmetCondensation;
    public float flashFilter;

    private void Awake() => Instance = this;

    public void DisplayStatusEffect(string statusEffect) => Debug.Log($"HUD status effect: {statusEffect}");

    public void ReadDialogue(DialogueSegment[] dialogueArray)
    {
        foreach (var segment in dialogueArray ?? Array.Empty<DialogueSegment>())
        {
            Debug.Log($"Ship dialogue: {segment.speakerText}: {segment.bodyText}");
        }
    }

    public void DisplaySpitOnHelmet() => Debug.Log("HUD: slime on the helmet");

    public void UpdateHealthUI(int health, bool hurtPlayer = true) => Debug.Log($"HUD: health {health}{(hurtPlayer ? ", hurt flash" : "")}");

    public void RadiationWarningHUD() => Debug.Log("HUD: radiation warning");

    public void GetNewStoryLogServerRpc(int logID) => Debug.Log($"Story log {logID} unlocked");

    public void AttemptScanNewCreature(int enemyID) => Debug.Log($"Bestiary entry {enemyID} scanned");
}

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance;

    public bool powerOffPermanently;
    public int minEnemiesToSpawn;
    public int minOutsideEnemiesToSpawn;
    public GameObject[] outsideAINodes;

    private void Awake() => Instance = this;

    public void FlickerLights() => Debug.Log("Lights flicker");

    public void SwitchPower(bool on) => Debug.Log($"Power switched {(on ? "on" : "off")}");

    public GameObject SpawnEnemyGameObject(Vector3 spawnPosition, float yRot, int enemyNumber, EnemyType enemyType = null)
    {
        var enemy = new GameObject(enemyType.enemyName);
        enemy.transform.position = spawnPosition;
        Debug.Log($"Spawned {enemy.name} at {spawnPosition}");
        return enemy;
    }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;

    public PlayerControllerB localPlayerController;

    private void Awake() => Instance = this;
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance;

    public PlayerControllerB[] allPlayerScripts;
    public int collidersAndRoomMaskAndDefault;

    private void Awake() => Instance = this;
}

public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance;

    public float earsRingingTimer;

    private void Awake() => Instance = this;
}

public class TimeOfDay : MonoBehaviour
{
    public static TimeOfDay Instance;

    public bool insideLighting;
    public float currentWeatherVariable;
    public float currentWeatherVariable2;
    public SelectableLevel currentLevel;
    public float globalTime;
    public UnityEvent onTimeSync = new UnityEvent();

    private void Awake() => Instance = this;

    private void Update()
    {
        globalTime += Time.deltaTime;
        onTimeSync.Invoke();
    }
}

public class EnemyAI : MonoBehaviour
{
    /// <summary>True within proximityAwareness, or within range and width degrees of where the enemy looks.</summary>
    public bool CheckLineOfSightForPosition(Vector3 objectPosition, float width = 45f, int range = 60, float proximityAwareness = -1f)
    {
        var distance = Vector3.Distance(transform.position, objectPosition);
        return distance < proximityAwareness || distance <= range && Vector3.Angle(transform.forward, objectPosition - transform.position) <= width;
    }

    public void SetEnemyStunned(bool setToStunned, float setToStunTime = 1f) =>
        Debug.Log(setToStunned ? $"{name} stunned for {setToStunTime} s" : $"{name} no longer stunned");
}

public class EnemyAICollisionDetect : MonoBehaviour
{
    public EnemyAI mainScript;
}

public class EnemyAINestSpawnObject : MonoBehaviour
{
    public EnemyType enemyType;
}

public class EnemyType : ScriptableObject
{
    public string enemyName;
}

public class EntranceTeleport : MonoBehaviour
{
    public int entranceId;
}

public class InteractTrigger : MonoBehaviour
{
    public bool interactable = true;
    public string disabledHoverTip;
}

public class SelectableLevel : ScriptableObject
{
    public string sceneName;
    public RandomWeatherWithVariables[] randomWeathers = Array.Empty<RandomWeatherWithVariables>();
}

[Serializable]
public class RandomWeatherWithVariables
{
    public LevelWeatherType weatherType;
    public int weatherVariable;
    public int weatherVariable2;
}

public enum LevelWeatherType
{
    Stormy,
    Foggy,
    Flooded,
    Eclipsed
}

[Serializable]
public class DialogueSegment
{
    public string speakerText;
    public string bodyText;
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        public int health = 100;
        public bool isPlayerDead;
        public bool criticallyInjured;
        public bool bleedingHeavily;
        public ulong playerClientId;
        public Camera gameplayCamera;
        public PlayerControllerB spectatedPlayerScript;
        public bool isInsideFactory;
        public float slimeOnFace;
        public GameObject[] slimeOnFaceDecals;

        public void DamagePlayerServerRpc(int damageNumber, int newHealthAmount) =>
            Debug.Log($"Player {playerClientId} health sent to the server: {newHealthAmount}");

        /// <summary>True when the point is within range of the camera and within width degrees of where it looks.</summary>
        public bool HasLineOfSightToPosition(Vector3 pos, float width = 45f, int range = 60)
        {
            var eye = gameplayCamera.transform;
            return Vector3.Distance(eye.position, pos) <= range && Vector3.Angle(eye.forward, pos - eye.position) <= width;
        }
    }
}
