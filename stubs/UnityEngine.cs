// Stand-in for the Unity engine (UnityEngine, its Events and UI): the members that the mod and the game's
// stand-in call, in 2D, and Frames, which runs frames as Unity's player loop would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

#pragma warning disable 660, 661
namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Object
    {
        bool destroyed;
        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }

        static bool Alive(Object o) => (object)o != null && !o.destroyed;
        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b) => (object)a == b || !Alive(a) && !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        // There is one scene and it is never unloaded.
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Destroy takes effect at once here, so the object reads as null and leaves its parent
        /// straight away. Unity only marks it and destroys it after the current frame's update
        /// loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!Alive(obj)) return;
            obj.destroyed = true;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) Destroy(child.gameObject);
                go.transform.SetParent(null, false);
                go.components.ForEach(c => c.destroyed = true);
            }
            else if (obj is Component c) c.gameObject.components.Remove(c);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static Object Instantiate(Object original, Transform parent) => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            // Only a GameObject can be copied here, and a component original throws
            // InvalidCastException. Unity copies that component's whole GameObject and returns the
            // matching component.
            var from = (GameObject)(Object)original;
            var go = from.Clone(null);
            if (worldPositionStays) { go.transform.position = from.transform.position; go.transform.rotation = from.transform.rotation; }
            go.transform.SetParent(parent, worldPositionStays);
            go.Wake();
            return (T)(Object)go;
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var go = ((GameObject)original).Clone(null);
            go.transform.position = position;
            go.transform.rotation = rotation;
            go.Wake();
            return go;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool activeSelf { get; set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Transform transform => (Transform)components[0];

        GameObject() { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            foreach (var type in components)
                if (type != typeof(RectTransform)) AddComponent(type);
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            Wake();
        }

        public T GetComponent<T>() => (T)(object)components.Find(c => c is T);
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            var c = Attach((Component)Activator.CreateInstance(type, true));
            Wake();
            return c;
        }

        Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b) { b.awake = false; Frames.live.Add(b); }
            return c;
        }

        // Each component is a copy of the original's fields; children are copied with their locals.
        internal GameObject Clone(Transform parent)
        {
            var go = new GameObject { name = name, hideFlags = hideFlags, activeSelf = activeSelf };
            // Copy is a shallow MemberwiseClone, so list fields are shared with the original, and
            // references to components inside the prefab still point at the prefab's. Unity's
            // Instantiate gives serialized lists their own copies and remaps such references to
            // the new objects.
            foreach (var c in components) go.Attach(c.Copy());
            go.transform.SetParent(parent, false);
            foreach (var child in transform.children) child.gameObject.Clone(go.transform);
            return go;
        }

        // Unity calls Awake once, when the object is first active in the hierarchy.
        internal void Wake()
        {
            if (!activeInHierarchy) return;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour b && !b.awake) { b.awake = true; Frames.Call(b, "Awake"); }
            foreach (var child in transform.children.ToArray()) child.gameObject.Wake();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        internal virtual Component Copy() => (Component)MemberwiseClone();
    }

    public class MonoBehaviour : Component
    {
        internal bool awake;
        /// <summary>
        /// The routine keeps running while its object is inactive, since only a destroyed owner
        /// stops it, and nothing is returned. Unity stops a behaviour's coroutines when its
        /// GameObject is deactivated and returns a Coroutine.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Frames.Resume(this, routine);
    }

    // 2D: a local position, a rotation about z in degrees and a scale, under a parent.
    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        internal float localAngle;
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        float angle => localAngle + (parent == null ? 0f : parent.angle);
        Vector3 scale => parent == null ? localScale : Vector3.Scale(parent.scale, localScale);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : Vector3.Scale(Quaternion.Euler(0f, 0f, -parent.angle) * (value - parent.position), parent.scale, true);
        }
        public Quaternion rotation { get => Quaternion.Euler(0f, 0f, angle); set => localAngle += value.z - angle; }
        public Vector3 eulerAngles => new Vector3(0f, 0f, Mathf.Repeat(angle, 360f));

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(scale, point);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position;
            float a = angle;
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            // Only position and angle are kept, and localScale stays as it was. Unity also adjusts
            // the local scale to keep the world scale.
            if (worldPositionStays) { position = pos; rotation = Quaternion.Euler(0f, 0f, a); }
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.Euler(0f, 0f, axis.z < 0f ? -angle : angle);
            position = point + q * (position - point);
            localAngle += q.z;
        }

        internal override Component Copy()
        {
            var t = (Transform)base.Copy();
            t.parent = null;
            t.children = new List<Transform>();
            return t;
        }
    }

    public class RectTransform : Transform { }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }

    public class WaitForSeconds { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public class WaitForSecondsRealtime { internal readonly float seconds; public WaitForSecondsRealtime(float time) { seconds = time; } }

    /// <summary>
    /// Stand-in only: runs frames as the player loop would. Each frame advances the clocks, calls Update on
    /// every live behaviour that is awake and active, steps the coroutines whose wait is over, then LateUpdate.
    /// </summary>
    public static class Frames
    {
        /// <summary>
        /// Every frame lasts exactly 0.02 s, whereas Unity's deltaTime follows the real time each
        /// frame took.
        /// </summary>
        public const float Delta = 0.02f;
        internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        static readonly List<(MonoBehaviour owner, IEnumerator routine, Func<bool> ready)> waiting = new List<(MonoBehaviour, IEnumerator, Func<bool>)>();
        static int frame;

        public static void Run(float seconds)
        {
            for (int n = (int)Math.Ceiling(seconds / Delta - 0.001f); n > 0; n--) Frame();
        }

        public static void Frame()
        {
            frame++;
            Time.Advance(Delta);
            live.RemoveAll(b => !b);
            Each("Update");
            foreach (var w in waiting.ToArray())
                if (w.ready()) { waiting.Remove(w); Resume(w.owner, w.routine); }
            Each("LateUpdate");
        }

        static void Each(string method)
        {
            foreach (var b in live.ToArray())
                if (b && b.awake && b.gameObject.activeInHierarchy) Call(b, method);
        }

        internal static void Call(MonoBehaviour b, string method)
        {
            try { b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(b, null); }
            catch (TargetInvocationException e) { Console.WriteLine("[Unity] " + e.InnerException); }
        }

        // Runs the coroutine to its next yield and waits as that yield asks.
        internal static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner || !routine.MoveNext()) return;
            int at = frame;
            Func<bool> ready = () => frame > at;
            if (routine.Current is WaitForSeconds s) { float until = Time.time + s.seconds; ready = () => Time.time >= until; }
            if (routine.Current is WaitForSecondsRealtime r) { float until = Time.unscaledTime + r.seconds; ready = () => Time.unscaledTime >= until; }
            waiting.Add((owner, routine, ready));
        }
    }

    public class ResourcesAPI
    {
        static readonly ResourcesAPI standard = new ResourcesAPI();
        // The game's Resources folder: an inactive object whose children are its prefabs, a path's parts nested.
        internal static GameObject folder;
        public static ResourcesAPI overrideAPI { get; set; }
        internal static ResourcesAPI current => overrideAPI ?? standard;

        protected ResourcesAPI() { }

        protected internal virtual Object Load(string path, Type systemTypeInstance)
        {
            Transform t = folder?.transform;
            foreach (var part in path.Split('/')) t = t?.children.Find(c => c.name == part);
            var found = t?.gameObject;
            return found != null && systemTypeInstance.IsInstanceOfType(found) ? found : null;
        }
    }

    public static class Resources
    {
        public static Object Load(string path) => ResourcesAPI.current.Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => ResourcesAPI.current.Load(path, typeof(T)) as T;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public float magnitude => ((Vector3)this).magnitude;
        public static float Distance(Vector2 a, Vector2 b) => ((Vector3)a - b).magnitude;
        // Counter-clockwise is positive.
        public static float SignedAngle(Vector2 from, Vector2 to) => Mathf.Atan2(from.x * to.y - from.y * to.x, from.x * to.x + from.y * to.y) * Mathf.Rad2Deg;
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override string ToString() => $"({x:0.00}, {y:0.00})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        internal static Vector3 Scale(Vector3 a, Vector3 b, bool divide = false) => divide ? new Vector3(a.x / b.x, a.y / b.y, a.z / b.z) : new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        /// <summary>
        /// Prints only x and y, to two places; Unity's Vector3 prints all three components.
        /// </summary>
        public override string ToString() => ((Vector2)this).ToString();
    }

    // A rotation about z alone, in degrees: enough for 2D.
    public struct Quaternion
    {
        internal float z;
        /// <summary>
        /// z holds an angle in degrees and x and y are dropped, whereas a Unity Quaternion stores
        /// four unit-quaternion components. q.z here is therefore not Unity's q.z.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { z = z };
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float r = q.z * Mathf.Deg2Rad, c = Mathf.Cos(r), s = Mathf.Sin(r);
            return new Vector3(c * v.x - s * v.y, s * v.x + c * v.y, v.z);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180.0), Rad2Deg = (float)(180.0 / Math.PI);
        public static float Abs(float f) => Math.Abs(f);
        public static float Acos(float f) => (float)Math.Acos(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Repeat(float t, float length) => Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
        public static float MoveTowards(float current, float target, float maxDelta) => Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
        public static bool Approximately(float a, float b) => Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), 1E-45f * 8f);
    }

    public class Texture2D : Object
    {
        Color32[] pixels;
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { pixels = new Color32[width * height]; }
        public void SetPixels32(Color32[] colors) => pixels = (Color32[])colors.Clone();
        // Uploads the pixels to the graphics card; the stand-in draws nothing.
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }
        /// <summary>
        /// The texture and pivot are dropped and only the rect and scale kept, unlike Unity, whose
        /// sprite keeps both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite { rect = rect, pixelsPerUnit = pixelsPerUnit };
    }

    public class SpriteRenderer : Component { public Sprite sprite; public int sortingOrder; }
    public class AudioSource : Component { public bool playOnAwake = true; }
    public class BoxCollider2D : Component { public Vector2 size = new Vector2(1f, 1f), offset; }
    /// <summary>
    /// No physics runs in this stub: velocity is only stored and never moves the body. Unity
    /// integrates it each physics step while simulated is true.
    /// </summary>
    public class Rigidbody2D : Component { public bool simulated = true; public Vector2 velocity; }
    public class HingeJoint2D : Component { public Vector2 anchor; }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { foreach (var call in calls.ToArray()) call(); }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour { public Sprite sprite; public Color color = new Color(1f, 1f, 1f, 1f); }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}
