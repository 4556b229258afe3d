/*
 * Holds the plugin's GUID, name and version as compile-time string constants shared across the
 * code.
 */
using BepInEx;
using BepInEx.Configuration;
using BrireVio.Scripts;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace BrireVio;

public static class MyPluginInfo
{
    public const string PLUGIN_GUID = "BrireVio";
    public const string PLUGIN_NAME = "BrireVio";
    public const string PLUGIN_VERSION = "1.0.0";
}
