// Stand-in for Unity's player loop: the frame loop, messages, coroutines, Destroy, Instantiate,
// serialized-field defaults, tags and scene loading. `Engine` is the stand-in's own API, used only
// by the player and the tests. Not Unity's code: written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Every frame lasts exactly 1/60 s here, and Frame sets it again each time; in Unity,
        /// deltaTime follows the real time between frames scaled by timeScale, and this class has
        /// no timeScale.
        /// </summary>
        public static float deltaTime { get; internal set; } = Engine.Step;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) => this.seconds = seconds; }
    public sealed class WaitUntil : YieldInstruction { internal readonly Func<bool> predicate; public WaitUntil(Func<bool> predicate) => this.predicate = predicate; }
    public sealed class WaitWhile : YieldInstruction { internal readonly Func<bool> predicate; public WaitWhile(Func<bool> predicate) => this.predicate = predicate; }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly List<IEnumerator> stack = new List<IEnumerator>();
        internal object wait;
        internal float resumeAt;
        internal int steppedFrame = -1;
        internal bool finished;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    /// <summary>
    /// The header text is dropped here, while Unity keeps it in the attribute's header field for
    /// the Inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    public static class Engine
    {
        public const float Step = 1f / 60f;
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Component> tickers = new List<Component>();
        static readonly Dictionary<string, List<GameObject>> tags = new Dictionary<string, List<GameObject>>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<(Object obj, float at)> timedDestroy = new List<(Object, float)>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly Dictionary<Type, bool> tickerTypes = new Dictionary<Type, bool>();
        static bool building;
        static int suppress;
        static string pendingScene;

        /// <summary>The scene loaded last.</summary>
        public static string SceneName { get; private set; }
        /// <summary>Exceptions thrown by the scripts, as logged.</summary>
        public static readonly List<string> Errors = new List<string>();
        /// <summary>Live objects in creation order, prefab assets left out.</summary>
        public static IEnumerable<GameObject> Objects => objects.Where(g => !g.destroyed && !g.asset);

        public static void RegisterScene(string name, Action builder) => builders[name] = builder;

        /// <summary>A prefab asset: never in a scene, gets no messages, not found by tag, not unloaded.
        /// Objects parented under it are part of the asset.</summary>
        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name) { isAssetRoot = true };
            Refresh(go);
            return go;
        }

        public static void LoadScene(string name)
        {
            if (!builders.ContainsKey(name)) { Debug.LogError("Scene '" + name + "' couldn't be loaded: the scene is missing"); return; }
            pendingScene = name;
        }

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            Time.deltaTime = Step;
            if (pendingScene != null) LoadNow();
            Time.time += Step;
            Time.frameCount++;
            foreach (var mb in behaviours.ToList())
                if (!mb.destroyed && !mb.started && mb.onEnabled)
                {
                    mb.started = true;
                    if (Invoke(mb, "Start", null, false, out object r) && r is IEnumerator routine) StartCoroutine(mb, routine, "Start");
                }
            // FixedUpdate and the physics step run exactly once a frame here, with the frame's own
            // step; Unity runs them zero or more times a frame on a separate fixed timestep.
            foreach (var mb in behaviours.ToList()) if (Live(mb)) Invoke(mb, "FixedUpdate", null, false, out _);
            foreach (var c in tickers.ToList()) if (Ticks(c)) c.EnginePhysicsStep(Step);
            // No LateUpdate is sent anywhere in this loop, while Unity calls it every frame after
            // Update and after the coroutines that yielded null have resumed.
            foreach (var mb in behaviours.ToList()) if (Live(mb)) Invoke(mb, "Update", null, false, out _);
            RunCoroutines();
            foreach (var c in tickers.ToList()) if (Ticks(c)) c.EngineAnimationStep(Step);
            foreach (var t in timedDestroy.Where(t => t.at <= Time.time + 1e-4f).ToList()) { timedDestroy.Remove(t); Destroy(t.obj, 0f); }
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToList();
                pendingDestroy.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            tickers.RemoveAll(c => c.destroyed);
            Input.EndFrame();
        }

        /// <summary>Runs frames for the given game time.</summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / Step);
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Sends a message to every live object, as Unity does with OnApplicationQuit.</summary>
        public static void Broadcast(string message)
        {
            foreach (var go in Objects.ToList())
                if (go.activeInHierarchy) go.SendMessage(message, null, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>Forgets every object, coroutine and scene: a fresh start for the next run.</summary>
        public static void Reset()
        {
            suppress++;
            foreach (var go in objects.ToList()) if (!go.destroyed && go.transform.parent == null) DestroyTree(go, false);
            suppress--;
            objects.Clear(); behaviours.Clear(); tickers.Clear(); tags.Clear(); coroutines.Clear();
            pendingDestroy.Clear(); timedDestroy.Clear(); builders.Clear(); Errors.Clear();
            pendingScene = null; SceneName = null; building = false; suppress = 0;
            Time.time = 0f; Time.frameCount = 0;
        }

        static void LoadNow()
        {
            string name = pendingScene;
            pendingScene = null;
            foreach (var go in objects.ToList())
                if (!go.destroyed && !go.asset && !go.dontDestroy && go.transform.parent == null) DestroyTree(go, true);
            SceneName = name;
            building = true;
            try { builders[name](); }
            finally { building = false; }
            foreach (var mb in behaviours.ToList()) if (!mb.destroyed) Activate(mb);
        }

        static bool Live(MonoBehaviour mb) => !mb.destroyed && mb.started && mb.onEnabled;
        static bool Ticks(Component c) => !c.destroyed && c.m_go.hierActive && !c.m_go.asset && !(c is Behaviour b && !b.enabled);

        // ---- registration, activation and messages ----

        internal static void Register(GameObject go)
        {
            objects.Add(go);
            Retag(go, null, go.tag);
        }

        internal static void AddedComponent(Component c)
        {
            Type t = c.GetType();
            if (!tickerTypes.TryGetValue(t, out bool ticks))
            {
                const BindingFlags f = BindingFlags.Instance | BindingFlags.NonPublic;
                ticks = t.GetMethod("EnginePhysicsStep", f).DeclaringType != typeof(Component)
                     || t.GetMethod("EngineAnimationStep", f).DeclaringType != typeof(Component);
                tickerTypes[t] = ticks;
            }
            if (ticks) tickers.Add(c);
            ApplyDefaults(c, t, 0);
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                if (!building && suppress == 0) Activate(mb);
            }
        }

        internal static void Retag(GameObject go, string oldTag, string newTag)
        {
            if (oldTag != null && tags.TryGetValue(oldTag, out var old)) old.Remove(go);
            if (!tags.TryGetValue(newTag, out var list)) tags[newTag] = list = new List<GameObject>();
            // Keeping each tag list in creation order makes a tag lookup give the earliest created
            // active object here; Unity does not promise which of several tagged objects it
            // returns.
            int i = list.Count;
            while (i > 0 && list[i - 1].id > go.id) i--;
            list.Insert(i, go);
        }

        internal static IEnumerable<GameObject> WithTag(string tag) =>
            tags.TryGetValue(tag, out var list) ? list.Where(g => g.activeInHierarchy && !g.asset).ToList() : Enumerable.Empty<GameObject>();

        static bool Effective(GameObject g) => g.hierActive && !g.asset && !g.destroyed;

        internal static void Refresh(GameObject go)
        {
            var changed = new List<GameObject>();
            Recompute(go, changed);
            if (building || suppress > 0) return;
            foreach (var g in changed)
            {
                bool now = Effective(g);
                foreach (var c in g.components.ToList())
                    if (c is MonoBehaviour mb && !mb.destroyed)
                    {
                        if (now && Effective(g)) Activate(mb);
                        else if (!now) Deactivate(mb);
                    }
            }
        }

        static void Recompute(GameObject g, List<GameObject> changed)
        {
            Transform p = g.transform.parent;
            bool before = Effective(g);
            g.hierActive = g.m_active && (p == null || p.gameObject.hierActive);
            g.asset = p == null ? g.isAssetRoot : p.gameObject.asset;
            if (before != Effective(g)) changed.Add(g);
            foreach (var child in g.transform.children) Recompute(child.gameObject, changed);
        }

        static void Activate(MonoBehaviour mb)
        {
            if (!Effective(mb.m_go)) return;
            if (!mb.awoken) { mb.awoken = true; Invoke(mb, "Awake", null, false, out _); }
            if (mb.enabled && !mb.onEnabled && !mb.destroyed && Effective(mb.m_go))
            {
                mb.onEnabled = true;
                Invoke(mb, "OnEnable", null, false, out _);
            }
        }

        static void Deactivate(MonoBehaviour mb)
        {
            if (mb.onEnabled)
            {
                mb.onEnabled = false;
                Invoke(mb, "OnDisable", null, false, out _);
            }
            StopCoroutines(c => c.owner == mb);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (building || suppress > 0 || !mb.awoken) return;
            if (mb.enabled) Activate(mb);
            else if (mb.onEnabled) { mb.onEnabled = false; Invoke(mb, "OnDisable", null, false, out _); }
        }

        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            if (methods.TryGetValue((type, name, args), out var m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
            return methods[(type, name, args)] = m;
        }

        /// <summary>Calls a message on a behaviour, as SendMessage does; an exception is logged, not thrown.</summary>
        internal static bool Call(MonoBehaviour mb, string name, object arg, bool allowArg) => Invoke(mb, name, arg, allowArg, out _);

        static bool Invoke(MonoBehaviour mb, string name, object arg, bool allowArg, out object result)
        {
            result = null;
            MethodInfo m = allowArg && arg != null ? FindMethod(mb.GetType(), name, 1) : null;
            m ??= FindMethod(mb.GetType(), name, 0);
            if (m == null && allowArg) m = FindMethod(mb.GetType(), name, 1);
            if (m == null) return false;
            try { result = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null); }
            catch (TargetInvocationException e) { LogException(mb.GetType().Name + "." + name, e.InnerException); }
            return true;
        }

        static void LogException(string where, Exception e)
        {
            string line = e.GetType().Name + " in " + where + ": " + e.Message;
            Errors.Add(line + "\n" + e.StackTrace);
            Debug.LogError(line);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.m_go.activeInHierarchy || owner.destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine, methodName = methodName };
            co.stack.Add(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(Func<Coroutine, bool> which)
        {
            foreach (var co in coroutines.Where(which).ToList()) { co.finished = true; coroutines.Remove(co); }
        }

        static void RunCoroutines()
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.finished || co.steppedFrame == Time.frameCount) continue;
                if (co.owner.destroyed) { co.finished = true; coroutines.Remove(co); continue; }
                bool ready = co.wait switch
                {
                    null => true,
                    WaitForSeconds _ => Time.time >= co.resumeAt - 1e-4f,
                    WaitUntil u => Test(co, u.predicate, true),
                    WaitWhile w => Test(co, w.predicate, false),
                    Coroutine c => c.finished,
                    _ => true,
                };
                if (ready && !co.finished) Advance(co);
            }
        }

        static bool Test(Coroutine co, Func<bool> predicate, bool want)
        {
            try { return predicate() == want; }
            catch (Exception e) { LogException(co.owner.GetType().Name + " coroutine", e); co.finished = true; coroutines.Remove(co); return false; }
        }

        static void Advance(Coroutine co)
        {
            co.steppedFrame = Time.frameCount;
            while (!co.finished)
            {
                IEnumerator top = co.stack[co.stack.Count - 1];
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    LogException(co.owner.GetType().Name + " coroutine", e);
                    co.finished = true; coroutines.Remove(co);
                    return;
                }
                if (co.finished) return;
                if (!moved)
                {
                    co.stack.RemoveAt(co.stack.Count - 1);
                    if (co.stack.Count == 0) { co.finished = true; coroutines.Remove(co); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Add(nested); continue; }
                co.wait = y;
                if (y is WaitForSeconds s) co.resumeAt = Time.time + s.seconds;
                return;
            }
        }

        // ---- destroying ----

        internal static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.destroyed) return;
            if (t > 0f) { timedDestroy.Add((obj, Time.time + t)); return; }
            if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
            if (obj is GameObject go) go.pendingDestroy = true;
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            // Destroying a Transform does nothing here, whereas Unity refuses it and logs an
            // error.
            if (obj is GameObject go)
            {
                go.transform.parent?.children.Remove(go.transform);
                DestroyTree(go, true);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour mb) Dispose(mb, true);
                c.m_go.components.Remove(c);
                c.destroyed = true;
            }
        }

        static void DestroyTree(GameObject go, bool messages)
        {
            foreach (Transform child in go.transform.children.ToList()) DestroyTree(child.gameObject, messages);
            foreach (var c in go.components) if (c is MonoBehaviour mb) Dispose(mb, messages);
            foreach (var c in go.components) c.destroyed = true;
            go.destroyed = true;
            if (tags.TryGetValue(go.tag, out var list)) list.Remove(go);
        }

        static void Dispose(MonoBehaviour mb, bool messages)
        {
            if (messages && mb.onEnabled) Invoke(mb, "OnDisable", null, false, out _);
            mb.onEnabled = false;
            if (messages && mb.awoken) Invoke(mb, "OnDestroy", null, false, out _);
            StopCoroutines(c => c.owner == mb);
        }

        // ---- instantiating ----

        internal static Object Instantiate(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            suppress++;
            GameObject clone;
            try
            {
                clone = CloneTree(source, map);
                clone.name = source.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from) CopyFields(from, pair.Value, from.GetType(), map, 0);
                if (parent != null) { clone.transform.m_parent = parent; parent.children.Add(clone.transform); }
                if (placed) { clone.transform.position = position; clone.transform.rotation = rotation; }
                Recompute(clone, new List<GameObject>());
            }
            finally { suppress--; }
            if (!building && suppress == 0) ActivateTree(clone);
            return map[original];
        }

        static void ActivateTree(GameObject go)
        {
            foreach (var c in go.components.ToList()) if (c is MonoBehaviour mb && !mb.destroyed) Activate(mb);
            foreach (Transform child in go.transform.children.ToList()) ActivateTree(child.gameObject);
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            go.tag = source.tag;
            go.layer = source.layer;
            go.m_active = source.m_active;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_go = go;
                go.components.Add(copy);
                AddedComponent(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                var childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.m_parent = go.transform;
                go.transform.children.Add(childCopy.transform);
            }
            return go;
        }

        // ---- serialization rules ----

        static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (f.DeclaringType.Assembly == stubs) return true;
            return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && JsonUtility.SerializableType(f.FieldType);
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f)) yield return f;
        }

        static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(type))
                if (Clone(f.GetValue(from), map, depth, out object value)) f.SetValue(to, value);
        }

        static bool Clone(object v, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = v;
            if (v == null || v is string) return true;
            if (v is Object o) { if (map.TryGetValue(o, out var copy)) result = copy; return true; }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return true;
            if (depth > 10) { result = null; return true; }
            if (v is Array a)
            {
                var arr = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) if (Clone(a.GetValue(i), map, depth + 1, out var e)) arr.SetValue(e, i);
                result = arr;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v) list.Add(Clone(item, map, depth + 1, out var e) ? e : null);
                result = list;
                return true;
            }
            if (!JsonUtility.SerializableType(t)) return false;
            if (t.IsValueType)
            {
                if (t.Assembly != stubs) CopyFields(v, v, t, map, depth + 1);
                return true;
            }
            result = New(t);
            CopyFields(v, result, t, map, depth + 1);
            return true;
        }

        static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        /// <summary>What Unity's serializer leaves in null serialized fields: "", empty arrays and lists,
        /// new instances of serializable classes.</summary>
        static void ApplyDefaults(object obj, Type type, int depth)
        {
            if (depth > 7) return;
            foreach (var f in Fields(type))
            {
                if (f.DeclaringType.Assembly == stubs) continue;
                Type ft = f.FieldType;
                object v = f.GetValue(obj);
                if (v == null)
                {
                    if (ft == typeof(string)) v = "";
                    else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
                    else if (!ft.IsValueType && !typeof(Object).IsAssignableFrom(ft) && ft.IsSerializable) v = New(ft);
                    else continue;
                    f.SetValue(obj, v);
                }
                if (!ft.IsValueType && ft != typeof(string) && !ft.IsArray && !typeof(Object).IsAssignableFrom(ft) && !ft.IsGenericType)
                    ApplyDefaults(v, ft, depth + 1);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single exists here, while Unity also has Additive, which keeps the scenes already
    /// loaded; the LoadScene overload that takes a mode ignores it.
    /// </summary>
    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.LoadScene(sceneName);
    }
}
