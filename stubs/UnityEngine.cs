// Stand-in for the Unity engine (UnityEngine, UnityEngine.Events). Not Unity's code: a small object model,
// life cycle, frame loop, coroutines and sphere physics, with only the members the plug-in calls, so that its
// components can run outside the game. Engine.Step is the host's frame; Engine.Reset forgets everything.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public static void Destroy(Object obj) => Engine.pendingDestroys.Add(obj);

        /// <summary>
        /// Only components are searched, so a GameObject or ScriptableObject type gives an empty
        /// array. Components on inactive objects are included, whereas Unity's FindObjectsOfType
        /// leaves inactive objects out by default.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.components.OfType<T>().ToArray();

        /// <summary>
        /// The sort mode is ignored; results always come in the order components were added.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>();

        public override string ToString() => $"{name} ({GetType().Name})";
    }

    public enum FindObjectsSortMode
    {
        None,
        InstanceID
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public int layer;
        /// <summary>
        /// Only the object's own flag counts. A child of an inactive parent still gets Start,
        /// Update and physics here, unlike Unity, where such a child is inactive in the hierarchy.
        /// </summary>
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            if (value == activeSelf || destroyed)
            {
                return;
            }
            activeSelf = value;
            foreach (var component in components.ToArray())
            {
                if (value)
                {
                    Engine.Wake(component);
                }
                else
                {
                    Engine.Send(component, "OnDisable");
                }
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, nonPublic: true);
            component.gameObject = this;
            components.Add(component);
            Engine.components.Add(component);
            if (activeSelf)
            {
                Engine.Wake(component);
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>
        /// Inactive objects are found too, unlike Unity's GameObject.Find, which returns only
        /// active objects.
        /// </summary>
        public static GameObject Find(string name)
        {
            var path = name.Split('/');
            return Engine.objects.FirstOrDefault(obj => Engine.MatchesPath(obj.transform, path, path.Length - 1));
        }
    }

    public class Component : Object
    {
        internal bool awoken;
        internal bool started;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        /// <summary>
        /// Position and forward are plain stored fields. Moving a parent does not move its
        /// children, and forward is not derived from a rotation as in Unity.
        /// </summary>
        public Vector3 position;
        public Vector3 forward = Vector3.forward;
        public Transform parent { get; private set; }

        public void SetParent(Transform newParent) => parent = newParent;

        /// <summary>
        /// Only a direct child with exactly this name is matched; Unity also accepts a path
        /// separated by '/'.
        /// </summary>
        public Transform Find(string childName) =>
            Engine.objects.Select(obj => obj.transform).FirstOrDefault(t => t.parent == this && t.name == childName);
    }

    /// <summary>
    /// There is no enabled flag, so every behaviour on an active object gets Start and Update,
    /// whereas Unity skips behaviours that are disabled.
    /// </summary>
    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// On an inactive or destroyed owner, the routine never runs at all; Unity refuses such a
        /// start and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            Engine.Resume(coroutine);
            return coroutine;
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class Material : Object
    {
    }

    public class Camera : Behaviour
    {
    }

    public class AudioSource : Behaviour
    {
        public bool playOnAwake = true;
        public bool loop;
        public float spatialBlend;
        public float volume = 1f;
    }

    /// <summary>A sphere of radius around its object's position.</summary>
    public class Collider : Component
    {
        public float radius = 0.5f;
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
        internal int resumeFrame;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>The host's side of the engine: frames, the life cycle and the objects alive.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static int frame;

        /// <summary>Every live object, in creation order.</summary>
        public static IReadOnlyList<GameObject> Objects => objects;

        public static void Step(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            var live = components.Where(c => c is Behaviour && c.gameObject.activeSelf && !c.destroyed).ToArray();
            foreach (var component in live.Where(c => !c.started))
            {
                component.started = true;
                Send(component, "Start");
            }
            foreach (var component in live.Where(c => !c.destroyed && c.gameObject.activeSelf))
            {
                Send(component, "Update");
            }
            foreach (var coroutine in coroutines.ToArray())
            {
                if (coroutine.resumeFrame <= frame && coroutine.resumeAt <= Time.time)
                {
                    coroutines.Remove(coroutine);
                    Resume(coroutine);
                }
            }
            while (pendingDestroys.Count > 0)
            {
                var obj = pendingDestroys[0];
                pendingDestroys.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        public static void Reset()
        {
            objects.Clear();
            components.Clear();
            pendingDestroys.Clear();
            coroutines.Clear();
            Time.time = 0f;
            Time.deltaTime = 0f;
        }

        /// <summary>Calls a message method such as Awake or Update, whatever its access, as Unity does.</summary>
        public static void Send(Component component, string message)
        {
            for (var type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null)
                {
                    continue;
                }
                try
                {
                    method.Invoke(component, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.Log($"{e.InnerException.GetType().Name} in {component.GetType().Name}.{message}: {e.InnerException.Message}");
                }
                return;
            }
        }

        internal static void Wake(Component component)
        {
            if (!component.awoken)
            {
                component.awoken = true;
                Send(component, "Awake");
            }
            if (component.gameObject.activeSelf && !component.destroyed)
            {
                Send(component, "OnEnable");
            }
        }

        internal static void Resume(Coroutine coroutine)
        {
            try
            {
                if (coroutine.owner.destroyed || !coroutine.owner.gameObject.activeSelf || !coroutine.routine.MoveNext())
                {
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.Log($"{e.GetType().Name} in a coroutine of {coroutine.owner.GetType().Name}: {e.Message}");
                return;
            }
            coroutine.resumeFrame = frame + 1;
            // Any yield other than WaitForSeconds resumes on the next frame. Yielding a nested
            // IEnumerator or Coroutine does not wait for it to finish, as it would in Unity.
            coroutine.resumeAt = coroutine.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
            coroutines.Add(coroutine);
        }

        internal static bool MatchesPath(Transform transform, string[] path, int index)
        {
            if (transform == null || transform.name != path[index])
            {
                return false;
            }
            return index == 0 || MatchesPath(transform.parent, path, index - 1);
        }

        private static void DestroyNow(Object obj)
        {
            if (obj == null || obj.destroyed)
            {
                return;
            }
            if (obj is GameObject gameObject)
            {
                foreach (var child in objects.Where(o => o.transform.parent == gameObject.transform).ToArray())
                {
                    DestroyNow(child);
                }
                foreach (var component in gameObject.components.ToArray())
                {
                    DestroyNow(component);
                }
                objects.Remove(gameObject);
            }
            else if (obj is Component component)
            {
                if (component.gameObject.activeSelf && component.awoken)
                {
                    Send(component, "OnDisable");
                }
                components.Remove(component);
            }
            obj.destroyed = true;
        }
    }

    public static class Time
    {
        public static float deltaTime;
        public static float time;
    }

    public static class Random
    {
        private static readonly System.Random source = new System.Random();

        /// <summary>Both ends inclusive.</summary>
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * (source.Next(0, (1 << 24) + 1) / (float)(1 << 24));

        /// <summary>The upper end is exclusive.</summary>
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive <= minInclusive ? minInclusive : source.Next(minInclusive, maxExclusive);
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);
        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static float Angle(Vector3 from, Vector3 to)
        {
            var lengths = from.magnitude * to.magnitude;
            return lengths < 1e-15f ? 0f : (float)(Math.Acos(Mathf.Clamp(Dot(from, to) / lengths, -1f, 1f)) * 180.0 / Math.PI);
        }

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            var toTarget = target - current;
            var distance = toTarget.magnitude;
            return distance <= maxDistanceDelta || distance == 0f ? target : current + toTarget / distance * maxDistanceDelta;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color red => new Color(1f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color yellow => new Color(1f, 0.92156863f, 0.015686275f);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard output, prefixed with Time.time to two decimals.
        /// </summary>
        public static void Log(object message) =>
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[{0:F2}] {1}", Time.time, message));
    }

    /// <summary>The editor's scene view is not rebuilt: a gizmo prints what it would draw.</summary>
    public static class Gizmos
    {
        public static Color color;

        public static void DrawWireSphere(Vector3 center, float radius) =>
            Debug.Log(string.Format(CultureInfo.InvariantCulture, "Gizmo: wire sphere {0} at {1}, radius {2}", color, center, radius));
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public static class Physics
    {
        /// <summary>
        /// A collider counts if its object is active and its layer is in the mask. There is no
        /// trigger option.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            LiveColliders(layerMask).Where(c => Vector3.Distance(c.transform.position, position) <= radius + c.radius).ToArray();

        /// <summary>True when the segment passes through a live collider on a layer in the mask.</summary>
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var segment = end - start;
            return LiveColliders(layerMask).Any(c =>
            {
                var center = c.transform.position;
                var t = segment.sqrMagnitude == 0f ? 0f : Mathf.Clamp(Vector3.Dot(center - start, segment) / segment.sqrMagnitude, 0f, 1f);
                return Vector3.Distance(start + segment * t, center) <= c.radius;
            });
        }

        private static IEnumerable<Collider> LiveColliders(int layerMask) =>
            Engine.components.OfType<Collider>().Where(c => c.gameObject.activeSelf && (layerMask & (1 << c.gameObject.layer)) != 0);
    }

    // The inspector's attributes: the editor is not rebuilt, so they carry no behaviour.
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class MinAttribute : Attribute
    {
        public MinAttribute(float min) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int minLines, int maxLines) { }
    }

    public class SerializeField : Attribute
    {
    }

    public class HideInInspector : Attribute
    {
    }

    public class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        public void Invoke()
        {
            foreach (var listener in listeners.ToArray())
            {
                listener();
            }
        }
    }
}
