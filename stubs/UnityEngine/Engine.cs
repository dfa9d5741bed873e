// Stand-in for the Unity engine's object model and player loop (not the real engine): game objects,
// components, messages found by name, coroutines, activation, cloning, destruction and scene reloads,
// driven frame by frame by a host program through EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string _name;
        internal bool destroyed;

        public virtual string name { get { return _name; } set { _name = value; } }

        /// <summary>
        /// Only a GameObject may be passed here: a Component fails this cast with an
        /// InvalidCastException, whereas Unity's Destroy removes just that component.
        /// </summary>
        public static void Destroy(Object obj) { EngineHost.pendingDestroy.Add((GameObject)obj); }

        public static void DontDestroyOnLoad(Object obj)
        {
            var go = obj as GameObject ?? ((Component)obj).gameObject;
            go.persistent = true;
        }

        public static T Instantiate<T>(T original) where T : Object { return EngineHost.Instantiate(original); }

        static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b) { return ReferenceEquals(a, b) || !Alive(a) && !Alive(b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool persistent;
        internal bool active = true;
        public readonly Transform transform;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            EngineHost.objects.Add(this);
            transform = new Transform { gameObject = this };
            components.Add(transform);
        }

        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (active == value) return;
            var before = EngineHost.ActiveSet(this);
            active = value;
            EngineHost.Changed(this, before);
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T) return (T)(object)c;
            return default(T);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (EngineHost.holdAwake == 0 && activeInHierarchy)
                EngineHost.Wake(c);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null && t.gameObject.activeInHierarchy) return c;
            }
            return default(T);
        }

        public void SendMessage(string method, object value = null) { EngineHost.Send(gameObject, method, value); }

        public void SendMessageUpwards(string method, object value = null)
        {
            for (var t = transform; t != null; t = t.parent)
                EngineHost.Send(t.gameObject, method, value);
        }

        public void BroadcastMessage(string method, object value = null)
        {
            foreach (var go in EngineHost.Tree(gameObject))
                EngineHost.Send(go, method, value);
        }
    }

    public class Transform : Component
    {
        Transform _parent;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 eulerAngles;

        public Vector3 position
        {
            // World position is the sum of the parents' local positions. Unlike Unity, the
            // parent's eulerAngles and localScale are not applied, so a child of a rotated or
            // scaled parent ends up somewhere other than where Unity would place it.
            get { return _parent == null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent == null ? value : value - _parent.position; }
        }

        public Transform parent
        {
            get { return _parent; }
            set
            {
                var before = EngineHost.ActiveSet(gameObject);
                var world = position;
                SetParent(value);
                position = world;
                EngineHost.Changed(gameObject, before);
            }
        }

        internal void SetParent(Transform p)
        {
            if (_parent != null) _parent.children.Remove(this);
            _parent = p;
            if (p != null) p.children.Add(this);
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        internal bool awakened, started;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (awakened && gameObject.activeInHierarchy)
                    EngineHost.Call(this, value ? "OnEnable" : "OnDisable", null);
            }
        }

        public bool isActiveAndEnabled { get { return _enabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Returns nothing, unlike Unity's StartCoroutine, which returns a Coroutine, and this
        /// class offers no StopCoroutine.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) { EngineHost.StartRoutine(this, routine); }
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// The host's side of the engine: it loads the scene through a builder, runs frames and feeds
    /// the pointer, as Unity's player does for a game.
    /// </summary>
    public static class EngineHost
    {
        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public float wake;
            public int frame;
        }

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<GameObject> pendingDestroy = new List<GameObject>();
        internal static int holdAwake;
        internal static bool loadRequested;
        static List<Routine> routines = new List<Routine>();
        static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static HashSet<string> touching = new HashSet<string>();
        static List<Action> later = new List<Action>();
        static Action builder;
        static int frameCount;
        static bool pointerHeld;
        static Vector3 pointerPosition;
        static GameObject pointerTarget;
        static string[] pointerMessages = new string[0];

        /// <summary>Exceptions thrown by scripts; like the engine, the frame goes on after one.</summary>
        public static int errors;

        /// <summary>Loads the scene through the builder (kept for reloads): all but DontDestroyOnLoad objects go first.</summary>
        public static void Load(Action build = null)
        {
            if (build != null) builder = build;
            loadRequested = false;
            foreach (var go in objects.ToArray())
                if (go.transform.parent == null && !go.persistent)
                    DestroyNow(go);
            holdAwake++;
            builder();
            holdAwake--;
            foreach (var go in objects.ToArray())
                if (go.activeInHierarchy)
                    foreach (var c in go.components.ToArray())
                        if (go.activeInHierarchy && c is Behaviour && !((Behaviour)c).awakened) Wake(c);
            FlushDestroy();
        }

        /// <summary>Sets the pointer for the next frame, and the mouse messages its target gets then.</summary>
        public static void Mouse(bool held, Vector3 position, GameObject target, params string[] messages)
        {
            pointerHeld = held;
            pointerPosition = position;
            pointerTarget = target;
            pointerMessages = messages;
        }

        /// <summary>Runs an action at the start of the next frame (a service answering later).</summary>
        public static void Later(Action action) { later.Add(action); }

        public static void Frame(float dt)
        {
            frameCount++;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.realtimeSinceStartup += dt;

            var now = later.ToArray();
            later.Clear();
            foreach (var a in now) a();

            Input.down = pointerHeld && !Input.held;
            Input.held = pointerHeld;
            Input.mousePosition = pointerPosition;
            var col = pointerTarget == null ? null : pointerTarget.GetComponent<Collider2D>();
            if (col != null && col.enabled && pointerTarget.activeInHierarchy)
                foreach (var m in pointerMessages) Send(pointerTarget, m, null);
            pointerTarget = null;

            Triggers();
            foreach (var b in Behaviours())
                if (!b.started && b.awakened && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Call(b, "Start", null);
                }
            foreach (var b in Behaviours())
                if (b.started && b.isActiveAndEnabled) Call(b, "Update", null);
            foreach (var r in routines.ToArray())
                if (r.frame != frameCount && routines.Contains(r) && Time.time >= r.wake)
                    Step(r);
            foreach (var b in Behaviours())
                if (b.started && b.isActiveAndEnabled) Call(b, "LateUpdate", null);
            FlushDestroy();
            if (loadRequested) Load();
        }

        /// <summary>Pause then quit, as the device does when the player leaves; prefs are saved.</summary>
        public static void Quit()
        {
            foreach (var b in Behaviours()) if (b.gameObject.activeInHierarchy) Call(b, "OnApplicationPause", true);
            foreach (var b in Behaviours()) if (b.gameObject.activeInHierarchy) Call(b, "OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        public static List<GameObject> Objects() { return new List<GameObject>(objects); }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in objects)
                foreach (var c in go.components)
                    if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
            return list;
        }

        internal static List<GameObject> Tree(GameObject root)
        {
            var list = new List<GameObject> { root };
            for (int i = 0; i < list.Count; i++)
                foreach (var t in list[i].transform.children) list.Add(t.gameObject);
            return list;
        }

        internal static HashSet<GameObject> ActiveSet(GameObject root)
        {
            var set = new HashSet<GameObject>();
            foreach (var go in Tree(root)) if (go.activeInHierarchy) set.Add(go);
            return set;
        }

        /// <summary>Sends Awake/OnEnable to what became active and OnDisable to what stopped being active.</summary>
        internal static void Changed(GameObject root, HashSet<GameObject> before)
        {
            if (holdAwake > 0) return;
            foreach (var go in Tree(root))
            {
                bool was = before.Contains(go);
                if (!was && go.activeInHierarchy)
                {
                    foreach (var c in go.components.ToArray())
                        if (go.activeInHierarchy) Wake(c);
                }
                else if (was && !go.activeInHierarchy)
                {
                    routines.RemoveAll(r => r.owner.gameObject == go);
                    foreach (var c in go.components.ToArray())
                    {
                        var b = c as Behaviour;
                        if (b != null && b.awakened && b._enabled) Call(b, "OnDisable", null);
                    }
                }
            }
        }

        internal static void Wake(Component c)
        {
            var b = c as Behaviour;
            if (b == null) return;
            if (!b.awakened)
            {
                b.awakened = true;
                Call(b, "Awake", null);
            }
            if (b._enabled && b.gameObject.activeInHierarchy) Call(b, "OnEnable", null);
        }

        internal static void Send(GameObject go, string method, object value)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour) Call(c, method, value);
        }

        internal static void Call(Component c, string name, object value)
        {
            var type = c.GetType();
            MethodInfo m;
            if (!methods.TryGetValue(type.FullName + ":" + name, out m))
            {
                for (var t = type; t != null && m == null; t = t.BaseType)
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (mi.Name == name && mi.GetParameters().Length <= 1) { m = mi; break; }
                methods[type.FullName + ":" + name] = m;
            }
            // A component without the method is skipped silently, whereas Unity's SendMessage,
            // with its default RequireReceiver option, logs an error when no receiver is found.
            if (m == null) return;
            try
            {
                var result = m.Invoke(c, m.GetParameters().Length == 1 ? new[] { value } : null);
                if (result is IEnumerator) StartRoutine((MonoBehaviour)c, (IEnumerator)result);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
        }

        static void Report(Exception e)
        {
            errors++;
            Console.Error.WriteLine(e);
        }

        internal static void StartRoutine(MonoBehaviour owner, IEnumerator body)
        {
            var r = new Routine { owner = owner, body = body };
            routines.Add(r);
            Step(r);
        }

        static void Step(Routine r)
        {
            r.frame = frameCount;
            bool more;
            try { more = r.body.MoveNext(); }
            catch (Exception e) { Report(e); more = false; }
            if (!more) { routines.Remove(r); return; }
            // Only WaitForSeconds delays the routine. Any other yielded value, a nested
            // IEnumerator or coroutine included, resumes it on the next frame, whereas Unity waits
            // for a nested coroutine to finish.
            var wait = r.body.Current as WaitForSeconds;
            r.wake = wait == null ? 0 : Time.time + wait.seconds;
        }

        /// <summary>OnTriggerEnter2D to both objects when two active, enabled circles start to overlap.</summary>
        static void Triggers()
        {
            // Overlapping circles are enough to raise the message: unlike Unity, no Rigidbody2D or
            // trigger flag is needed, and OnTriggerStay2D and OnTriggerExit2D are never sent.
            var cols = new List<Collider2D>();
            foreach (var go in objects)
            {
                var c = go.GetComponent<Collider2D>();
                if (c != null && c.isActiveAndEnabled) cols.Add(c);
            }
            var now = new HashSet<string>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Vector3 d = cols[i].transform.position - cols[j].transform.position;
                    if (d.x * d.x + d.y * d.y >= (cols[i].radius + cols[j].radius) * (cols[i].radius + cols[j].radius)) continue;
                    string key = cols[i].GetHashCode() + ":" + cols[j].GetHashCode();
                    now.Add(key);
                    if (touching.Contains(key)) continue;
                    Send(cols[i].gameObject, "OnTriggerEnter2D", cols[j]);
                    Send(cols[j].gameObject, "OnTriggerEnter2D", cols[i]);
                }
            touching = now;
        }

        static void FlushDestroy()
        {
            var list = pendingDestroy.ToArray();
            pendingDestroy.Clear();
            foreach (var go in list) DestroyNow(go);
        }

        static void DestroyNow(GameObject root)
        {
            if (root.destroyed) return;
            root.SetActive(false);
            foreach (var go in Tree(root))
            {
                foreach (var c in go.components)
                {
                    var b = c as Behaviour;
                    if (b != null && b.awakened) Call(b, "OnDestroy", null);
                    c.destroyed = true;
                }
                go.destroyed = true;
                objects.Remove(go);
            }
            root.transform.SetParent(null);
        }

        internal static T Instantiate<T>(T original) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            holdAwake++;
            var clone = Clone(source, null, map);
            clone.name = source.name + "(Clone)";
            clone.transform.localPosition = source.transform.position;
            foreach (var pair in map)
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, map);
                    var b = pair.Key as Behaviour;
                    if (b != null) ((Behaviour)pair.Value)._enabled = b._enabled;
                }
            holdAwake--;
            Changed(clone, new HashSet<GameObject>());
            return (T)map[original];
        }

        static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            go.active = source.active;
            go.transform.SetParent(parent);
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localScale = source.transform.localScale;
            go.transform.eulerAngles = source.transform.eulerAngles;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source.components)
                if (!(c is Transform)) map[c] = go.AddComponent(c.GetType());
            foreach (var child in source.transform.children.ToArray())
                Clone(child.gameObject, go.transform, map);
            return go;
        }

        /// <summary>Copies what the engine serialises: public fields, with links into the cloned tree
        /// pointed at the clones, and arrays and [Serializable] values copied, not shared.</summary>
        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            // Only public fields are copied. Unity also clones private fields marked
            // SerializeField and skips public ones marked NonSerialized, so both kinds differ from
            // Unity here.
            foreach (var f in from.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object value;
                if (!f.IsInitOnly && Copy(f.GetValue(from), map, out value)) f.SetValue(to, value);
            }
        }

        static bool Copy(object value, Dictionary<Object, Object> map, out object copy)
        {
            copy = value;
            if (value == null || value is string || value.GetType().IsValueType) return true;
            var obj = value as Object;
            if (!ReferenceEquals(obj, null))
            {
                Object mapped;
                if (map.TryGetValue(obj, out mapped)) copy = mapped;
                return true;
            }
            var array = value as Array;
            if (array != null)
            {
                var result = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object item;
                    Copy(array.GetValue(i), map, out item);
                    result.SetValue(item, i);
                }
                copy = result;
                return true;
            }
            var type = value.GetType();
            // Any other reference, such as a List<T>, which Unity clones like an array, is not
            // copied, and the clone's field keeps the value its own constructor gave it.
            if (type.Assembly != typeof(EngineHost).Assembly || !type.IsDefined(typeof(SerializableAttribute), false)) return false;
            copy = Activator.CreateInstance(type, true);
            CopyFields(value, copy, map);
            return true;
        }
    }
}
