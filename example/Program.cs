// The example host: does the part of BepInEx and of the game for the plug-in, and no more. It starts the
// network as host, loads the plug-in through the stand-in Chainloader, loads a level from a JSON scene file
// the way Unity loads one, runs frames, and prints each live object at the end.
// Usage: dotnet run --project example -- <scene.json>
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using BepInEx;
using BepInEx.Bootstrap;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;

internal static class Program
{
    /// <summary>
    /// Lets scene values reach private and protected instance fields and properties, the way
    /// serialized fields can be set in a scene; it is used for components and for nested objects.
    /// </summary>
    private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// Types named in the scene are looked up only in the plug-in's assembly and in the assembly
    /// that declares HUDManager, searched in that order.
    /// </summary>
    private static readonly Assembly[] Assemblies = { typeof(BrireVio.BrireVio).Assembly, typeof(HUDManager).Assembly };
    /// <summary>
    /// Objects are keyed by name, and TryAdd keeps the first one. A later object with the same name
    /// still exists, but fields, parents and calls cannot reach it by name.
    /// </summary>
    private static readonly Dictionary<string, GameObject> SceneObjects = new Dictionary<string, GameObject>();
    /// <summary>
    /// ScriptableObjects are keyed by the "name" member in their JSON, so every field that names
    /// the same asset receives one shared instance.
    /// </summary>
    private static readonly Dictionary<string, ScriptableObject> Assets = new Dictionary<string, ScriptableObject>();

    private static int Main(string[] args)
    {
        // Exactly one argument, the scene path, is accepted; anything else exits with code 2.
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- <scene.json>");
            return 2;
        }
        var scene = JsonDocument.Parse(File.ReadAllText(args[0])).RootElement;

        // The host starts before the plug-ins load, so NetworkManager.Singleton and IsServer are
        // already set when a plug-in's Awake runs.
        new GameObject("NetworkManager").AddComponent<NetworkManager>().StartHost();
        // Plug-ins are added to the manager object here. Their Awake therefore runs before any
        // scene object or static value exists.
        Chainloader.LoadPlugins(typeof(BrireVio.BrireVio).Assembly);
        // Each GUID gets metadata only and no Instance. It can be found in PluginInfos, but
        // nothing of it runs.
        foreach (var guid in Items(scene, "plugins"))
        {
            Chainloader.PluginInfos[guid.GetString()] = new PluginInfo { Metadata = new BepInPlugin(guid.GetString(), guid.GetString(), "1.0.0") };
        }
        // Each key is "Type.member", split at the last dot: "RoundManager.minEnemiesToSpawn" sets
        // the static minEnemiesToSpawn of RoundManager. A key with no dot gives split -1, and
        // Substring(0, -1) throws.
        if (scene.TryGetProperty("statics", out var statics))
        {
            foreach (var entry in statics.EnumerateObject())
            {
                var split = entry.Name.LastIndexOf('.');
                var type = FindType(entry.Name.Substring(0, split), typeof(object));
                SetMember(type, null, entry.Name.Substring(split + 1), entry.Value, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            }
        }

        LoadLevel(Items(scene, "objects").ToArray());

        // With the defaults of 1 second and 0.02 per frame, the loop steps about 50 frames.
        var seconds = scene.TryGetProperty("seconds", out var s) ? s.GetSingle() : 1f;
        var deltaTime = scene.TryGetProperty("deltaTime", out var d) ? d.GetSingle() : 0.02f;
        // OrderBy is stable, so calls with the same "at" keep their order from the file.
        var calls = Items(scene, "calls").OrderBy(c => c.GetProperty("at").GetSingle()).ToList();
        while (true)
        {
            // Due calls run before the frame that follows them. Calls at 0 therefore run after the
            // level is active but before any Start. The 1e-4 margin absorbs float drift: fifty
            // additions of 0.02 may not sum to exactly 1.
            while (calls.Count > 0 && calls[0].GetProperty("at").GetSingle() <= Time.time + 1e-4f)
            {
                Call(calls[0]);
                calls.RemoveAt(0);
            }
            // This check comes after the calls, so a call timed exactly at the end still runs
            // before the loop stops.
            if (Time.time >= seconds - 1e-4f)
            {
                break;
            }
            Engine.Step(deltaTime);
        }

        PrintState();
        return 0;
    }

    /// <summary>As Unity loads a level: every object inactive with its components and fields, then the editor's calls, then activation.</summary>
    private static void LoadLevel(JsonElement[] objects)
    {
        // Each object keeps its JSON and its components, so the later passes can run once every
        // object exists.
        var loaded = new List<(JsonElement json, GameObject obj, List<(JsonElement, Component)> components)>();
        foreach (var json in objects)
        {
            var obj = new GameObject(json.GetProperty("name").GetString());
            // The object is made inactive before its components are added, so AddComponent does
            // not wake them. Awake and OnEnable wait until all fields are set.
            obj.SetActive(false);
            SceneObjects.TryAdd(obj.name, obj);
            if (json.TryGetProperty("position", out var position))
            {
                obj.transform.position = (Vector3)Convert(position, typeof(Vector3));
            }
            if (json.TryGetProperty("forward", out var forward))
            {
                obj.transform.forward = (Vector3)Convert(forward, typeof(Vector3));
            }
            if (json.TryGetProperty("layer", out var layer))
            {
                obj.layer = layer.GetInt32();
            }
            // Components are created in this pass, but their fields are set in the next one. That
            // way a field can refer to an object that appears later in the file.
            var components = Items(json, "components").Select(c => (c, obj.AddComponent(FindType(c.GetProperty("type").GetString(), typeof(Component))))).ToList();
            loaded.Add((json, obj, components));
        }
        foreach (var (json, obj, components) in loaded)
        {
            // The parent is looked up by name. A name that no object has throws
            // KeyNotFoundException.
            if (json.TryGetProperty("parent", out var parent))
            {
                obj.transform.SetParent(SceneObjects[parent.GetString()].transform);
            }
            foreach (var (componentJson, component) in components)
            {
                // Every key except "type" names a field or property of the component.
                foreach (var member in componentJson.EnumerateObject().Where(m => m.Name != "type"))
                {
                    SetMember(component.GetType(), component, member.Name, member.Value, AnyInstance);
                }
            }
        }
        // Every component gets these messages, in file order, while all objects are still inactive
        // and before any Awake.
        foreach (var component in loaded.SelectMany(l => l.components).Select(c => c.Item2))
        {
            Engine.Send(component, "OnValidate");
            Engine.Send(component, "OnDrawGizmos");
        }
        foreach (var (json, obj, _) in loaded)
        {
            // An object without "active" is activated. Activation follows file order, so earlier
            // objects run Awake and OnEnable before later objects are active.
            if (!json.TryGetProperty("active", out var active) || active.GetBoolean())
            {
                obj.SetActive(true);
            }
        }
    }

    /// <summary>
    /// A missing key gives an empty sequence. A key whose value is not an array throws.
    /// </summary>
    private static IEnumerable<JsonElement> Items(JsonElement json, string key) =>
        json.TryGetProperty(key, out var items) ? items.EnumerateArray() : Enumerable.Empty<JsonElement>();

    /// <summary>
    /// Either the short or the full name matches, and the first type found that derives from
    /// baseType wins. Passing object accepts any type.
    /// </summary>
    private static Type FindType(string name, Type baseType) =>
        Assemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(t => (t.Name == name || t.FullName == name) && baseType.IsAssignableFrom(t))
        ?? throw new ArgumentException($"No type {name} in the plug-in or the stubs");

    /// <summary>
    /// Walks from the given type up through its base types. DeclaredOnly is needed at each level so
    /// that private members of a base class are found. On one type a field beats a property, and a
    /// member of the derived type beats one of the same name in a base.
    /// </summary>
    private static void SetMember(Type type, object target, string name, JsonElement value, BindingFlags flags)
    {
        for (; type != null; type = type.BaseType)
        {
            var field = type.GetField(name, flags | BindingFlags.DeclaredOnly);
            if (field != null)
            {
                field.SetValue(target, Convert(value, field.FieldType));
                return;
            }
            var property = type.GetProperty(name, flags | BindingFlags.DeclaredOnly);
            if (property != null)
            {
                property.SetValue(target, Convert(value, property.PropertyType));
                return;
            }
        }
        throw new ArgumentException($"No member {name}");
    }

    private static object Convert(JsonElement value, Type type)
    {
        if (type == typeof(string))
        {
            // A non-string value gives its raw JSON text, so 5 becomes "5".
            return value.ValueKind == JsonValueKind.String ? value.GetString() : value.ToString();
        }
        if (type == typeof(bool))
        {
            return value.GetBoolean();
        }
        if (type.IsEnum)
        {
            return Enum.Parse(type, value.GetString());
        }
        if (type.IsPrimitive)
        {
            // Numbers pass through double, and ChangeType rounds to the nearest integer with ties
            // to even: 3.7 gives 4 and 2.5 gives 2 for an int field.
            return System.Convert.ChangeType(value.GetDouble(), type, CultureInfo.InvariantCulture);
        }
        if (type == typeof(Vector3))
        {
            var xyz = value.EnumerateArray().Select(e => e.GetSingle()).ToArray();
            // The array needs at least three numbers; any extra numbers are ignored.
            return new Vector3(xyz[0], xyz[1], xyz[2]);
        }
        if (type == typeof(GameObject))
        {
            // A GameObject field holds the name of a scene object.
            return SceneObjects[value.GetString()];
        }
        if (typeof(Component).IsAssignableFrom(type))
        {
            // A component field also names a scene object and receives that object's first
            // component of the field's type.
            return SceneObjects[value.GetString()].GetComponent(type) ?? throw new ArgumentException($"{value} has no {type.Name}");
        }
        if (type == typeof(UnityEvent))
        {
            // Each element is a call object of the same form as the scene's "calls". It runs
            // through Call each time the event is invoked.
            var unityEvent = new UnityEvent();
            foreach (var call in value.EnumerateArray())
            {
                unityEvent.AddListener(() => Call(call));
            }
            return unityEvent;
        }
        if (type.IsArray)
        {
            // Select yields object[], so the items are copied into an array of the element type
            // before assignment.
            var items = value.EnumerateArray().Select(e => Convert(e, type.GetElementType())).ToArray();
            var array = Array.CreateInstance(type.GetElementType(), items.Length);
            Array.Copy(items, array, items.Length);
            return array;
        }
        if (typeof(IList).IsAssignableFrom(type))
        {
            // Needs a list type with a parameterless constructor. Its element type is taken from
            // the first generic argument.
            var list = (IList)Activator.CreateInstance(type);
            foreach (var item in value.EnumerateArray())
            {
                list.Add(Convert(item, type.GetGenericArguments()[0]));
            }
            return list;
        }
        // Every other type is read as an object of members. For a ScriptableObject, a "name"
        // already seen returns the shared asset, and its members are not applied again.
        var assetName = value.TryGetProperty("name", out var n) ? n.GetString() : null;
        if (typeof(ScriptableObject).IsAssignableFrom(type) && assetName != null && Assets.TryGetValue(assetName, out var asset))
        {
            return asset;
        }
        // The asset is registered before its members are set, so a nested reference to the same
        // name inside them gets this same instance. "name" is also set as a member, which gives
        // the asset its Object.name.
        var instance = Activator.CreateInstance(type, nonPublic: true);
        if (instance is ScriptableObject scriptable && assetName != null)
        {
            Assets[assetName] = scriptable;
        }
        foreach (var member in value.EnumerateObject())
        {
            SetMember(type, instance, member.Name, member.Value, AnyInstance);
        }
        return instance;
    }

    /// <summary>Runs a public method of that name on the object itself or on one of its components.</summary>
    private static void Call(JsonElement call)
    {
        var target = SceneObjects[call.GetProperty("target").GetString()];
        var method = call.GetProperty("method").GetString();
        var hasArg = call.TryGetProperty("arg", out var arg);
        // The GameObject is tried first, then its components in the order they were added, which
        // puts Transform first.
        foreach (var receiver in new object[] { target }.Concat(target.GetComponents<Component>()))
        {
            // GetMethods returns only public methods. A candidate must match the name and take one
            // parameter when "arg" is given, or none when it is not.
            foreach (var candidate in receiver.GetType().GetMethods().Where(m => m.Name == method && m.GetParameters().Length == (hasArg ? 1 : 0)))
            {
                object[] arguments;
                try
                {
                    // If the argument cannot be converted to this overload's parameter type, the
                    // next candidate is tried. An exception thrown by the invoked method itself is
                    // not caught here and ends the run.
                    arguments = hasArg ? new[] { Convert(arg, candidate.GetParameters()[0].ParameterType) } : null;
                }
                catch (Exception)
                {
                    continue;
                }
                candidate.Invoke(receiver, arguments);
                return;
            }
        }
        throw new ArgumentException($"{target.name} has no method {method}");
    }

    private static void PrintState()
    {
        Console.WriteLine("--- final state ---");
        // Inactive objects are listed; destroyed ones are not, because destruction removes them
        // from this list.
        foreach (var obj in Engine.Objects)
        {
            Console.WriteLine($"{obj.name} ({(obj.activeSelf ? "active" : "inactive")}) at {obj.transform.position}");
            // Transform is skipped because its position is already printed on the object's line.
            foreach (var component in obj.GetComponents<Component>().Where(c => !(c is Transform)))
            {
                var type = component.GetType();
                // DeclaredOnly limits the output to members of the concrete type, not those it
                // inherits.
                var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly;
                // Only primitive, enum, string and Vector3 members are printed; references and
                // collections are left out. Indexed properties are skipped because they cannot be
                // read without arguments.
                var values = type.GetFields(flags).Select(f => (f.Name, f.FieldType, Value: f.GetValue(component)))
                    .Concat(type.GetProperties(flags).Where(p => p.GetIndexParameters().Length == 0).Select(p => (p.Name, p.PropertyType, Value: p.GetValue(component))))
                    .Where(m => m.Item2.IsPrimitive || m.Item2.IsEnum || m.Item2 == typeof(string) || m.Item2 == typeof(Vector3))
                    .Select(m => string.Format(CultureInfo.InvariantCulture, "{0}={1}", m.Name, m.Value));
                Console.WriteLine($"  {type.Name}: {string.Join(", ", values)}");
            }
        }
    }
}
