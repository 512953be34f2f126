// Stand-in for Unity's player loop: the objects of the loaded scenes, MonoBehaviour messages,
// coroutines, fixed-step time, end-of-frame destroys and scene loads, and the
// registered scene compositions. The console player and the tests drive it with Step().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.Internal
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        /// <summary>Scene compositions by scene name: each builds its scene's objects as a scene file does.</summary>
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        /// <summary>Called once a frame after Update and coroutines (DOTween and the like hang here).</summary>
        public static event Action OnFrame;
        /// <summary>Called once a frame before Update (input and devices set their state here).</summary>
        public static event Action OnEarlyFrame;
        /// <summary>Called at the end of each frame, after LateUpdate.</summary>
        public static event Action OnEndFrame;
        public static bool QuitRequested;
        public static string ActiveSceneName = "";

        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<(Object obj, float at)> _toDestroy = new List<(Object, float)>();
        private static string _pendingScene;
        private static int _building;
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Clears every object, hook and clock, as a new run of the program.</summary>
        public static void Reset()
        {
            // The old run's objects are gone: statics still holding them (singletons) see null.
            foreach (var g in _objects) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
            _objects.Clear(); _toDestroy.Clear(); _pendingScene = null; _building = 0;
            OnFrame = null; OnEarlyFrame = null; OnEndFrame = null; QuitRequested = false;
            ActiveSceneName = "";
            Time.Reset();
            SceneManager.ResetEvents();
            Canvas.ResetEvents();
            ResetHooks?.Invoke();
        }
        /// <summary>Stand-ins with static state clear it here on Reset.</summary>
        public static event Action ResetHooks;

        public static void RunInitializeMethods(params Assembly[] assemblies)
        {
            var methods = assemblies.SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (m, attr: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.attr != null).ToList();
            foreach (var load in new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded, RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad })
                foreach (var x in methods.Where(x => x.attr.loadType == load)) x.m.Invoke(null, null);
        }
        public static void RunAfterSceneLoadMethods(params Assembly[] assemblies)
        {
            foreach (var m in assemblies.SelectMany(a => a.GetTypes()).SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
            {
                var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                if (attr != null && attr.loadType == RuntimeInitializeLoadType.AfterSceneLoad) m.Invoke(null, null);
            }
        }

        #region Objects

        internal static void Register(GameObject go) => _objects.Add(go);
        public static IEnumerable<GameObject> AllGameObjects() => _objects.Where(g => !g.destroyed).ToList();
        public static IEnumerable<T> FindAll<T>(bool includeInactive) where T : Object
        {
            if (typeof(GameObject) == typeof(T))
                return AllGameObjects().Where(g => includeInactive || g.activeInHierarchy).Cast<T>();
            return AllGameObjects().Where(g => includeInactive || g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<T>()).Where(c => !c.destroyed).ToList();
        }
        public static string PathOf(GameObject g) => g.transform.parent == null ? "/" + g.name : PathOf(g.transform.parent.gameObject) + "/" + g.name;

        /// <summary>Compositions build inside this: Awake and OnEnable wait until the scene is whole.</summary>
        public static void Build(Action compose)
        {
            var before = new HashSet<GameObject>(_objects);
            _building++;
            try { compose(); }
            finally { _building--; }
            if (_building == 0) Awaken(_objects.Where(g => !before.Contains(g)).ToList());
        }

        private static void Awaken(List<GameObject> objects)
        {
            foreach (var g in objects.Where(g => g.activeInHierarchy).ToList())
                foreach (var c in g.components.OfType<MonoBehaviour>().ToList())
                    if (!c.awoken && !c.destroyed && g.activeInHierarchy) { c.awoken = true; Call(c, "Awake"); if (c.isActiveAndEnabled) Call(c, "OnEnable"); }
        }

        internal static void ComponentAdded(Component c)
        {
            if (_building > 0 || !(c is MonoBehaviour mb) || !c.gameObject.activeInHierarchy) return;
            mb.awoken = true;
            Call(mb, "Awake");
            if (mb.isActiveAndEnabled) Call(mb, "OnEnable");
        }

        internal static void ActiveChanged(GameObject g, bool nowActive)
        {
            if (_building > 0) return;
            var all = g.GetComponentsInChildren<MonoBehaviour>(true);
            foreach (var c in all)
            {
                if (c.destroyed) continue;
                if (nowActive && c.gameObject.activeInHierarchy)
                {
                    if (!c.awoken) { c.awoken = true; Call(c, "Awake"); }
                    if (c.enabled) Call(c, "OnEnable");
                }
                else if (!nowActive && c.awoken && c.enabled)
                {
                    c.coroutines.ForEach(co => co.done = true);
                    Call(c, "OnDisable");
                }
            }
        }

        internal static void EnabledChanged(Behaviour b, bool nowEnabled)
        {
            if (_building > 0 || !(b is MonoBehaviour mb)) return;
            // Disabling the component here ends its coroutines. In Unity, setting enabled to false
            // leaves a MonoBehaviour's coroutines running; only deactivating its GameObject or
            // destroying it stops them.
            if (nowEnabled) { if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); } Call(mb, "OnEnable"); }
            else if (mb.awoken) { mb.coroutines.ForEach(co => co.done = true); Call(mb, "OnDisable"); }
        }

        internal static void ParentChanged(GameObject g)
        {
            if (g.transform.parent != null) g.keptOnLoad = false;
        }

        internal static void KeepOnLoad(Object target)
        {
            var g = target is Component c ? c.gameObject : target as GameObject;
            if (g != null) g.transform.root.gameObject.keptOnLoad = true;
        }
        private static bool IsKept(GameObject g) => g.transform.root.gameObject.keptOnLoad;

        internal static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.destroyed) return;
            _toDestroy.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject g)
            {
                var all = g.GetComponentsInChildren<Component>(true);
                foreach (var mb in all.OfType<MonoBehaviour>())
                {
                    if (mb.awoken && mb.isActiveAndEnabled) Call(mb, "OnDisable");
                    mb.coroutines.ForEach(co => co.done = true);
                }
                foreach (var mb in all.OfType<MonoBehaviour>()) if (mb.awoken) Call(mb, "OnDestroy");
                foreach (var t in g.GetComponentsInChildren<Transform>(true).Reverse())
                {
                    foreach (var c in t.gameObject.components) c.destroyed = true;
                    t.gameObject.destroyed = true;
                }
                g.transform.parentValue?.children.Remove(g.transform);
                g.transform.parentValue = null;
                _objects.RemoveAll(o => o.destroyed);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb && mb.awoken)
                {
                    if (mb.isActiveAndEnabled) Call(mb, "OnDisable");
                    mb.coroutines.ForEach(co => co.done = true);
                    Call(mb, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        #endregion

        #region Instantiate

        internal static Object Instantiate(Object original, Transform parent, bool worldStays)
        {
            var srcGo = original is Component oc ? oc.gameObject : original as GameObject;
            if (srcGo == null)
            {
                // A copy made with MemberwiseClone shares every reference-type field with the
                // original. Unity's Instantiate copies through serialization, so serialized lists
                // and nested class objects become new objects in the copy.
                var copy = (Object)CloneMember(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>();
            _building++;
            GameObject clone;
            try
            {
                clone = CloneTree(srcGo, map);
                foreach (var pair in map.ToList())
                    if (pair.Value is Component c && !(c is Transform)) RemapFields(c, map);
                clone.name = srcGo.name + "(Clone)";
                if (parent != null) clone.transform.SetParent(parent, worldStays);
            }
            finally { _building--; }
            if (_building == 0) Awaken(clone.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToList());
            return original is Component ? (Object)map[original] : clone;
        }

        private static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name);
            go.activeSelfValue = src.activeSelfValue;
            go.tag = src.tag; go.layer = src.layer;
            map[src] = go;
            var st = (RectTransform)src.transform; var dt = (RectTransform)go.transform;
            dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale;
            dt.anchorMin = st.anchorMin; dt.anchorMax = st.anchorMax; dt.pivot = st.pivot; dt.sizeDelta = st.sizeDelta;
            map[st] = dt;
            foreach (var c in src.components.Skip(1))
            {
                // Each component is a MemberwiseClone, so all its fields are copied, private ones
                // included, and fields holding lists or plain class objects still point at the
                // original's. RemapFields later replaces only references into the cloned tree and
                // arrays or generic lists of Unity objects. Unity's Instantiate instead builds new
                // copies of serialized lists and classes.
                var copy = (Component)CloneMember(c);
                copy.gameObject = go;
                copy.destroyed = false;
                if (copy is MonoBehaviour mb)
                {
                    SetField(mb, "awoken", false); SetField(mb, "started", false);
                    SetField(mb, "coroutines", new List<Coroutine>());
                }
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.children)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.parentValue = dt;
                dt.children.Add(cc.transform);
            }
            return go;
        }

        private static readonly MethodInfo _memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private static object CloneMember(object o) => _memberwiseClone.Invoke(o, null);
        private static void SetField(object o, string name, object value) => typeof(MonoBehaviour).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);

        private static IEnumerable<FieldInfo> FieldsOf(Type t)
        {
            for (; t != null && t != typeof(Component) && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        private static void RemapFields(object target, Dictionary<object, object> map)
        {
            foreach (var f in FieldsOf(target.GetType()))
            {
                if (f.IsInitOnly && !f.FieldType.IsClass) continue;
                var v = f.GetValue(target);
                if (v == null) continue;
                var mapped = Remap(v, f.FieldType, map);
                if (!ReferenceEquals(mapped, v)) f.SetValue(target, mapped);
            }
        }

        private static object Remap(object v, Type declared, Dictionary<object, object> map)
        {
            if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : v;
            if (v is Events.UnityEventBase ev) return ev.CloneFor(map);
            if (v is Array arr && typeof(Object).IsAssignableFrom(arr.GetType().GetElementType()))
            {
                var copy = (Array)arr.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), null, map), i);
                return copy;
            }
            if (v is IList list && v.GetType().IsGenericType && typeof(Object).IsAssignableFrom(v.GetType().GetGenericArguments()[0]))
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (var item in list) copy.Add(Remap(item, null, map));
                return copy;
            }
            return v;
        }

        #endregion

        #region Messages

        public static object Call(object target, string method, params object[] args)
        {
            var type = target.GetType();
            if (!_methods.TryGetValue((type, method), out var m))
            {
                for (var t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
                _methods[(type, method)] = m;
            }
            if (m == null) return null;
            try
            {
                var result = m.Invoke(target, args);
                // An IEnumerator returned by Awake or OnEnable is started as a coroutine here,
                // just like one returned by Start. In Unity only Start can be a coroutine; Awake
                // and OnEnable cannot.
                if (result is IEnumerator e && target is MonoBehaviour mb && (method == "Start" || method == "Awake" || method == "OnEnable"))
                    mb.StartCoroutine(e);
                return result;
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
                return null;
            }
        }

        #endregion

        #region Loop

        public static void LoadScene(string name) => _pendingScene = name;

        /// <summary>Destroys the scene's objects (not those kept on load) and builds the named scene.</summary>
        public static void LoadSceneNow(string name)
        {
            _pendingScene = null;
            if (!Scenes.TryGetValue(name, out var compose))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (var g in AllGameObjects().Where(g => g.transform.parent == null && !IsKept(g)).ToList()) DestroyNow(g);
            _toDestroy.RemoveAll(x => x.obj.destroyed);
            ActiveSceneName = name;
            Build(compose);
            SceneManager.RaiseLoaded(new Scene(name), LoadSceneMode.Single);
            // What the new scene destroyed as it woke (a kept singleton's copy) is gone before
            // its first frame, so it gets no Start.
            DestroyDue();
        }

        private static void DestroyDue()
        {
            foreach (var (obj, at) in _toDestroy.ToList())
                if (at <= Time.time) { _toDestroy.Remove((obj, at)); DestroyNow(obj); }
        }

        public static void Step()
        {
            Time.Advance();
            OnEarlyFrame?.Invoke();
            var behaviours = FindAll<MonoBehaviour>(false).ToList();
            foreach (var b in behaviours)
                if (!b.destroyed && !b.started && b.isActiveAndEnabled && b.awoken) { b.started = true; Call(b, "Start"); }
            // FixedUpdate and the physics step run exactly once per frame, with the frame's scaled
            // deltaTime, whenever timeScale is above zero. Unity runs them zero or more times per
            // frame, once for each step of Time.fixedDeltaTime that fits into the elapsed time.
            bool fixedStep = Time.timeScale > 0f;
            foreach (var b in behaviours)
                if (!b.destroyed && b.started && b.isActiveAndEnabled)
                {
                    if (fixedStep) Call(b, "FixedUpdate");
                }
            if (fixedStep) Physics.Step(Time.deltaTime);
            foreach (var b in behaviours)
                if (!b.destroyed && b.started && b.isActiveAndEnabled) Call(b, "Update");
            foreach (var b in behaviours)
            {
                // A behaviour that is disabled or inactive gets no coroutine steps this frame.
                // Unity keeps resuming the coroutines of a disabled component whose GameObject is
                // still active.
                if (b.destroyed || !b.isActiveAndEnabled) continue;
                foreach (var co in b.coroutines.ToList()) if (!co.done) co.Step();
                b.coroutines.RemoveAll(co => co.done);
            }
            OnFrame?.Invoke();
            foreach (var b in behaviours)
                if (!b.destroyed && b.started && b.isActiveAndEnabled) Call(b, "LateUpdate");
            Canvas.SendWillRenderCanvases();
            DestroyDue();
            OnEndFrame?.Invoke();
            if (_pendingScene != null) LoadSceneNow(_pendingScene);
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n && !QuitRequested; i++) Step();
        }

        #endregion
    }
}
