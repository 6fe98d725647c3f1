// Stand-in for the game engine's object model (Object, GameObject, Component, Transform,
// MonoBehaviour), written from the engine's public documentation and from what src/ and the host
// call. EngineLoop is the stand-in's own entry: the host builds a scene, then runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name = "";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();

        internal Object ShallowCopy() => (Object)MemberwiseClone();
        // Gives a copied object its own containers; the default shares nothing mutable.
        internal virtual void OnCopied() { }

        /// <summary>
        /// Removal is deferred to the end of EngineLoop.Frame, after LateUpdate and ticking, so the
        /// object still counts as alive for the rest of the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) EngineLoop.pendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) EngineLoop.DestroyNow(obj);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)EngineLoop.Clone(original, null, Quaternion.identity);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)EngineLoop.Clone(original, position, rotation);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspectorAttribute : Attribute { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool template;
        bool active = true;
        public int layer;
        public string tag = "Untagged";
        public Transform transform { get; private set; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            transform = rect ? new RectTransform() : new Transform();
            Attach(transform);
            foreach (Type t in components)
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool live => !destroyed && !template && activeInHierarchy;

        /// <summary>
        /// Only Awake is run here, for scripts not yet woken; this stub never calls OnEnable or
        /// OnDisable, which Unity calls when an object is activated or deactivated.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
            if (value && !EngineLoop.building && !template) EngineLoop.WakeHierarchy(this);
        }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            c.OnAdded();
            if (c is MonoBehaviour mb && !template)
            {
                EngineLoop.behaviours.Add(mb);
                if (!EngineLoop.building && activeInHierarchy) EngineLoop.Wake(mb);
            }
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in components)
                if (!c.destroyed && c is T t) return t;
            return null;
        }

        public T[] GetComponents<T>() where T : class
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
                if (!c.destroyed && c is T t) found.Add(t);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>() where T : class
        {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : null;
        }

        // Self included; inactive children are left out, as the engine does by default.
        public T[] GetComponentsInChildren<T>() where T : class
        {
            List<T> found = new List<T>();
            Collect(this, found, true);
            return found.ToArray();
        }

        static void Collect<T>(GameObject g, List<T> found, bool root) where T : class
        {
            if (!root && !g.activeSelf) return;
            foreach (Component c in g.components)
                if (!c.destroyed && c is T t) found.Add(t);
            foreach (Transform child in g.transform.children)
                Collect(child.gameObject, found, false);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        internal virtual void OnAdded() { }
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() where T : class => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field that only gates Update and LateUpdate in EngineLoop.Call; in Unity,
        /// setting it also calls OnEnable or OnDisable.
        /// </summary>
        public bool enabled = true;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float waitLeft;
        internal int startFrame;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;

        /// <summary>
        /// A name that matches no method leaves m null, so the call throws here, while Unity logs
        /// an error and starts nothing.
        /// </summary>
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }

        /// <summary>
        /// Unity refuses with an error when the object is inactive; here the first step runs at
        /// once whatever the object's state, and Frame drops the coroutine on the next frame.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine co = new Coroutine { owner = this, routine = routine, startFrame = EngineLoop.frameCount };
            if (EngineLoop.Step(co)) EngineLoop.coroutines.Add(co);
            return co;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentXform;
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => parentXform;
            set => SetParent(value, true);
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            parentXform?.children.Remove(this);
            parentXform = newParent;
            newParent?.children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
            localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentXform == null ? inParent : parentXform.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 world)
        {
            Vector3 inParent = parentXform == null ? world : parentXform.InverseTransformPoint(world);
            Vector3 v = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public Vector3 position
        {
            get => parentXform == null ? localPosition : parentXform.TransformPoint(localPosition);
            set => localPosition = parentXform == null ? value : parentXform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentXform == null ? localRotation : parentXform.rotation * localRotation;
            set => localRotation = parentXform == null ? value : Quaternion.Inverse(parentXform.rotation) * value;
        }

        public Vector3 lossyScale => parentXform == null ? localScale : Vector3.Scale(parentXform.lossyScale, localScale);

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public void LookAt(Vector3 target) => forward = target - position;

        public void Translate(float x, float y, float z) => position += rotation * new Vector3(x, y, z);
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// A plain field: changing it does not move the transform, whereas in Unity it sets the
        /// rect's position relative to its anchors.
        /// </summary>
        public Vector2 anchoredPosition;
    }

    public static class Time
    {
        public static float timeScale = 1f;
        /// <summary>
        /// A fixed step, not measured time: at the default 30 frames per second and timeScale 1,
        /// each frame lasts 1/30 second.
        /// </summary>
        public static float deltaTime => timeScale / Application.targetFrameRate;
    }

    public static class Application
    {
        /// <summary>
        /// Starts at 30 here, where it also sets deltaTime; in Unity it defaults to -1 and only
        /// requests a frame rate.
        /// </summary>
        public static int targetFrameRate = 30;
        /// <summary>
        /// Only reports the link through EngineLoop.Report; no browser is opened.
        /// </summary>
        public static void OpenURL(string url) => EngineLoop.Report("open URL " + url);
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        /// <summary>
        /// Settable fields with a fixed starting size; Unity's are read-only properties taken from
        /// the real display.
        /// </summary>
        public static int width = 560;
        public static int height = 1100;
        /// <summary>
        /// Stored only; it affects nothing here.
        /// </summary>
        public static int sleepTimeout;
    }

    public struct Touch
    {
        public Vector2 position;
    }

    // The host sets the finger each frame: SetFinger(point) while down, SetFinger(null) when up.
    public static class Input
    {
        static Vector2? finger;
        public static bool anyKeyDown { get; private set; }
        public static int touchCount => finger.HasValue ? 1 : 0;
        /// <summary>
        /// Gives zero whenever no finger is down, while Unity's mouse position keeps the last
        /// pointer location.
        /// </summary>
        public static Vector3 mousePosition => finger ?? Vector2.zero;
        public static Touch GetTouch(int index)
        {
            // Any index is accepted while a finger is down, and all give the same touch.
            if (!finger.HasValue) throw new ArgumentException("Index out of bounds.");
            return new Touch { position = finger.Value };
        }
        public static void SetFinger(Vector2? point)
        {
            anyKeyDown = point.HasValue && !finger.HasValue;
            finger = point;
        }
        internal static void EndFrame() { anyKeyDown = false; }
    }

    // Written through to one file, so saved progress survives a restart.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();
        static string path;

        public static void UseFile(string file)
        {
            path = file;
            values.Clear();
            if (file == null || !System.IO.File.Exists(file)) return;
            foreach (string line in System.IO.File.ReadAllLines(file))
            {
                int tab = line.IndexOf('\t');
                if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1);
            }
        }

        /// <summary>
        /// Writes the whole file on every change, whereas Unity writes preferences on Save or when
        /// the application quits.
        /// </summary>
        static void Save()
        {
            if (path == null) return;
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> kv in values) lines.Add(kv.Key + "\t" + kv.Value);
            System.IO.File.WriteAllLines(path, lines);
        }

        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void SetString(string key, string value) { values[key] = value; Save(); }
        public static string GetString(string key) => values.TryGetValue(key, out string v) ? v : "";
        public static void SetInt(string key, int value) => SetString(key, value.ToString());
        public static int GetInt(string key) => int.TryParse(GetString(key), out int v) ? v : 0;
        public static void DeleteAll() { values.Clear(); Save(); }
    }

    public static class EngineLoop
    {
        internal static bool building;
        internal static int frameCount;
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<ITicking> ticking = new List<ITicking>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // Where the stand-ins report what a player would see or hear outside the game (ads, links).
        public static Action<string> Report = Console.WriteLine;

        // Starts a new, empty world; objects made until EndScene are woken only then.
        public static void BeginScene()
        {
            behaviours.Clear(); coroutines.Clear(); pendingDestroy.Clear(); colliders.Clear(); ticking.Clear();
            frameCount = 0;
            Time.timeScale = 1f;
            Input.SetFinger(null);
            building = true;
        }

        public static void EndScene()
        {
            building = false;
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.gameObject.activeInHierarchy) Wake(mb);
        }

        // Prefab templates are not live: no Awake, Update or physics; their clones are.
        public static void MakeTemplate(GameObject root)
        {
            root.template = true;
            foreach (Component c in root.components)
            {
                if (c is MonoBehaviour mb) behaviours.Remove(mb);
                if (c is ITicking t) ticking.Remove(t);
            }
            foreach (Transform child in root.transform.children) MakeTemplate(child.gameObject);
        }

        public static void Frame()
        {
            frameCount++;
            // Besides Awake when a script is woken, only Update and LateUpdate are ever called;
            // Start, FixedUpdate and OnEnable, which Unity also calls, never run here.
            Call("Update");
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.startFrame == frameCount) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { coroutines.Remove(co); continue; }
                if (co.waitLeft > 0f) { co.waitLeft -= Time.deltaTime; if (co.waitLeft > 1e-6f) continue; }
                if (!Step(co)) coroutines.Remove(co);
            }
            Call("LateUpdate");
            foreach (ITicking t in ticking.ToArray())
                if (t.Live) t.Tick(Time.deltaTime);
            Input.EndFrame();
            foreach (Object o in pendingDestroy.ToArray()) DestroyNow(o);
            pendingDestroy.Clear();
        }

        static void Call(string method)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.awoken && mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
                    Invoke(mb, method);
        }

        internal static bool Invoke(MonoBehaviour mb, string method)
        {
            Type type = mb.GetType();
            if (!methods.TryGetValue((type, method), out MethodInfo m))
            {
                m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                methods[(type, method)] = m;
            }
            if (m == null) return false;
            // Like the engine, an exception in one script call is reported and the frame goes on.
            try { m.Invoke(mb, null); }
            catch (Exception e) { ReportError(e, type.Name + "." + method); }
            return true;
        }

        // A coroutine step that throws is reported and ends the coroutine, as in the engine.
        internal static bool Step(Coroutine co)
        {
            try { if (!co.routine.MoveNext()) return false; }
            catch (Exception e) { ReportError(e, co.owner.GetType().Name + " coroutine"); return false; }
            co.waitLeft = co.routine.Current is WaitForSeconds w ? w.seconds : 0f;
            return true;
        }

        // Mono passes some exceptions out of a reflection call unwrapped.
        static void ReportError(Exception e, string where)
        {
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Report("error: " + e.GetType().Name + " in " + where + ": " + e.Message);
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (mb.awoken) return;
            mb.awoken = true;
            Invoke(mb, "Awake");
        }

        internal static void WakeHierarchy(GameObject g)
        {
            if (!g.activeInHierarchy) return;
            foreach (MonoBehaviour mb in g.GetComponentsInChildren<MonoBehaviour>()) Wake(mb);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject g)
            {
                g.transform.parent?.children.Remove(g.transform);
                DestroyTree(g);
            }
            else if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                Forget(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyTree(GameObject g)
        {
            g.destroyed = true;
            foreach (Component c in g.components) Forget(c);
            foreach (Transform child in g.transform.children) DestroyTree(child.gameObject);
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb) behaviours.Remove(mb);
            if (c is Collider col) colliders.Remove(col);
            if (c is ITicking t) ticking.Remove(t);
        }

        // Copies a GameObject's whole hierarchy (references inside it point at the copies), or a
        // single asset such as a Material.
        internal static Object Clone(Object original, Vector3? position, Quaternion rotation)
        {
            if (original is Component comp)
            {
                GameObject copy = (GameObject)Clone(comp.gameObject, position, rotation);
                return copy.components[comp.gameObject.components.IndexOf(comp)];
            }
            if (!(original is GameObject root))
            {
                Object copy = original.ShallowCopy();
                copy.OnCopied();
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject result = CopyTree(root, null, map);
            foreach (KeyValuePair<Object, Object> kv in map)
                if (kv.Value is Component c && !(c is Transform)) Remap(c, map);
            result.name = root.name + "(Clone)";
            if (position.HasValue) { result.transform.position = position.Value; result.transform.rotation = rotation; }
            if (!building) WakeHierarchy(result);
            return result;
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject g = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            g.layer = src.layer;
            g.tag = src.tag;
            g.SetActive(src.activeSelf);
            map[src] = g;
            map[src.transform] = g.transform;
            Transform t = g.transform;
            t.localPosition = src.transform.localPosition;
            t.localRotation = src.transform.localRotation;
            t.localScale = src.transform.localScale;
            if (t is RectTransform rt) rt.anchoredPosition = ((RectTransform)src.transform).anchoredPosition;
            if (parent != null) t.SetParent(parent, false);
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                // MemberwiseClone copies every field, private and non-serialized ones included,
                // where Unity's Instantiate copies only serialized fields.
                Component copy = (Component)c.ShallowCopy();
                copy.gameObject = g;
                copy.destroyed = false;
                g.components.Add(copy);
                copy.OnCopied();
                map[c] = copy;
                copy.OnAdded();
                if (copy is MonoBehaviour mb) { mb.awoken = false; behaviours.Add(mb); }
            }
            foreach (Transform child in src.transform.children) CopyTree(child.gameObject, t, map);
            return g;
        }

        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (Type type = c.GetType(); type != typeof(Component); type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object copy)) f.SetValue(c, copy);
        }

        internal static void Register(ITicking t) => ticking.Add(t);

        sealed class ReferenceEqualityComparer : IEqualityComparer<Object>
        {
            public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();
            public bool Equals(Object a, Object b) => ReferenceEquals(a, b);
            public int GetHashCode(Object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
        }
    }

    // Components that advance with the frame (animations, sounds, particles).
    internal interface ITicking
    {
        bool Live { get; }
        void Tick(float dt);
    }
}
