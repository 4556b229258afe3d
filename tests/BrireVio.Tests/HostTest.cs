/*
 * Base class for every test. The constructor clears the engine, the game singletons, the static
 * registries and the loaded plugins, sets up the logger and captures console output; Dispose
 * restores the console. Tests build objects with Make, step time with Run, and read results
 * through Output and Alive.
 */
using System;
using System.IO;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using BrireVio.Scripts;
using GameNetcodeStuff;
using JLL.Components;
using LethalLevelLoader;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrireVio.Tests;

/// <summary>
/// Joins the plug-in's classes the way the hosts do: a fresh stand-in engine for every test, objects made
/// inactive, components added and set, then activated; frames run with Engine.Step; what is printed is kept.
/// </summary>
public abstract class HostTest : IDisposable
{
    /// <summary>
    /// The console writer in place before the test, put back by Dispose.
    /// </summary>
    private readonly TextWriter console = Console.Out;
    protected readonly StringWriter Output = new StringWriter();

    protected HostTest()
    {
        // All of this state is static and Console.Out is process-wide, which is why test
        // parallelization is disabled for the assembly.
        Engine.Reset();
        NetworkManager.Singleton?.Shutdown();
        HUDManager.Instance = null;
        RoundManager.Instance = null;
        GameNetworkManager.Instance = null;
        StartOfRound.Instance = null;
        TimeOfDay.Instance = null;
        SoundManager.Instance = null;
        KSignalCallReceiver.Receivers.Clear();
        JLevelEventTriggers.EventTriggers.Clear();
        Chainloader.PluginInfos.Clear();
        PatchedContent.ExtendedLevels.Clear();
        PatchedContent.ExtendedEnemyTypes.Clear();
        // "Test" is the source name seen in logged lines such as "[Error: Test] ...".
        KLogger.Init(new ManualLogSource("Test"), LogSeverity.Debug);
        Console.SetOut(Output);
    }

    public virtual void Dispose() => Console.SetOut(console);

    protected static T Make<T>(Action<T> setup = null, string name = null, Vector3 position = default) where T : Component
    {
        var obj = new GameObject(name ?? typeof(T).Name);
        obj.transform.position = position;
        // Deactivating before AddComponent lets setup assign fields before the component's
        // activation code runs on SetActive(true).
        obj.SetActive(false);
        var component = obj.AddComponent<T>();
        setup?.Invoke(component);
        obj.SetActive(true);
        return component;
    }

    protected static void Run(float seconds, float deltaTime = 0.02f)
    {
        // The frame count is seconds / deltaTime rounded, e.g. 2 / 0.25 gives 8 frames and 0.02 /
        // 0.02 gives 1. A quotient a hair off a whole number from float error still gives the
        // intended count.
        for (var i = 0; i < Math.Round(seconds / deltaTime); i++)
        {
            Engine.Step(deltaTime);
        }
    }

    /// <summary>
    /// Tests that expect enemies to be spawned call this first.
    /// </summary>
    protected static void StartHost() => new GameObject("NetworkManager").AddComponent<NetworkManager>().StartHost();

    /// <summary>A UnityEvent as a level maker wires one, counting its calls.</summary>
    protected static UnityEvent Counted(Counter counter)
    {
        var unityEvent = new UnityEvent();
        unityEvent.AddListener(() => counter.Calls++);
        return unityEvent;
    }

    /// <summary>The local player, with its camera at eye height looking along forward, and the game's player managers.</summary>
    protected static PlayerControllerB LocalPlayer(Vector3 position, Vector3 forward, int health = 100)
    {
        var player = Make<PlayerControllerB>(p => p.health = health, "Player", position);
        player.gameplayCamera = Make<Camera>(null, "PlayerCamera", position + Vector3.up * 1.5f);
        player.gameplayCamera.transform.forward = forward;
        // Registers the player as the local player and as the only entry of allPlayerScripts.
        Make<GameNetworkManager>(g => g.localPlayerController = player);
        Make<StartOfRound>(s => s.allPlayerScripts = [player]);
        return player;
    }

    protected static void SetPrivate(object target, string field, object value) =>
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>
    /// Tests treat absence from Engine.Objects as the object having been destroyed.
    /// </summary>
    protected static bool Alive(Component component) => System.Linq.Enumerable.Contains(Engine.Objects, component.gameObject);

    protected sealed class Counter
    {
        public int Calls;
    }
}
