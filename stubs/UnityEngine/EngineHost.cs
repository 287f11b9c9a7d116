// Stand-in for the Unity engine's player loop (the engine is not available here). It keeps the
// loaded objects, runs their messages in the engine's order (Awake, OnEnable, Start, FixedUpdate,
// Update, coroutines, end of frame), paces frames of 0.02 s of game time to real time, loads the
// scenes the host registers and carries out Destroy and Instantiate. The host drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        public const float FrameSeconds = 0.02f;

        private static readonly Dictionary<int, (string name, Action build)> _scenes = new Dictionary<int, (string, Action)>();
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Animator> _animators = new List<Animator>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<(Object obj, double due)> _destroyQueue = new List<(Object, double)>();
        private static readonly List<Action> _nextFrame = new List<Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Stopwatch _clock = Stopwatch.StartNew();

        private static (int index, AsyncOperation op)? _pendingLoad;
        private static bool _building;
        private static bool _inEndOfFrame;
        private static bool _quitRaised;
        private static double _nextFrameAt;

        internal static int activeSceneIndex = -1;
        internal static string activeSceneName = "";
        internal static int frameCount;

        /// <summary>The game asked to quit (Application.Quit); the host ends its loop.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>The loaded objects in the order they were made, prefabs left out.</summary>
        public static IEnumerable<GameObject> SceneObjects => Live.ToList();

        // The same without a copy, for lookups that make no objects while they run.
        internal static IEnumerable<GameObject> Live => _objects.Where(o => !o._destroyed);

        public static void RegisterScene(string name, int buildIndex, Action build) =>
            _scenes[buildIndex] = (name, build);

        /// <summary>Starts a new run: every object goes, time and input start over and the saved
        /// data and device id are read from the given folder.</summary>
        public static void Reset(string dataFolder)
        {
            foreach (var go in _objects) go._destroyed = true;
            foreach (var mb in _behaviours) mb._destroyed = true;
            _objects.Clear();
            _behaviours.Clear();
            _animators.Clear();
            _coroutines.Clear();
            _destroyQueue.Clear();
            _nextFrame.Clear();
            _pendingLoad = null;
            _building = false;
            activeSceneIndex = -1;
            activeSceneName = "";
            frameCount = 0;
            QuitRequested = false;
            _quitRaised = false;
            Time.Reset();
            Input.Reset();
            Application.ResetQuitting();
            PlayerPrefs.Open(dataFolder);
            SystemInfo.Open(dataFolder);
            _nextFrameAt = _clock.Elapsed.TotalSeconds;
        }

        /// <summary>Takes a built object tree out of the scene: it gets no messages, is not found,
        /// and serves as the original that Instantiate copies.</summary>
        public static GameObject MakePrefab(GameObject root)
        {
            root._prefab = true;
            foreach (var go in Subtree(root))
            {
                go._inScene = false;
                _objects.Remove(go);
            }
            return root;
        }

        public static void LoadScene(int buildIndex) => RequestLoad(buildIndex, new AsyncOperation());

        internal static void RequestLoad(int buildIndex, AsyncOperation op)
        {
            if (!_scenes.ContainsKey(buildIndex))
            {
                Debug.LogError($"Scene with build index {buildIndex} is not registered");
                return;
            }
            _pendingLoad = (buildIndex, op);
        }

        internal static int SceneIndex(string name) =>
            _scenes.Where(s => s.Value.name == name).Select(s => s.Key).DefaultIfEmpty(-1).First();

        internal static string SceneName(int index) => _scenes.TryGetValue(index, out var s) ? s.name : "";

        /// <summary>Calls the action at the start of the next frame, as an SDK reports back from its
        /// own screen.</summary>
        internal static void NextFrame(Action action) => _nextFrame.Add(action);

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            Pace();
            frameCount++;
            Time.Advance();
            if (_pendingLoad != null) DoLoad();
            var calls = _nextFrame.ToList();
            _nextFrame.Clear();
            calls.ForEach(call => call());

            RunStarts();
            // FixedUpdate runs once per frame while timeScale is above zero; Unity runs it as many
            // times as whole fixed steps fit in the scaled time that has passed, which can be none
            // or several.
            if (Time.timeScale > 0)
                ForEachBehaviour("FixedUpdate");
            RunStarts();
            // Only FixedUpdate and Update are sent in the loop: no LateUpdate, OnGUI or 2D physics
            // messages such as OnTriggerEnter2D, all of which Unity sends.
            ForEachBehaviour("Update");
            foreach (var animator in _animators.ToList())
                if (!animator._destroyed && animator.isActiveAndEnabled)
                    animator.Tick(Time.deltaTime);
            StepCoroutines(false);

            _inEndOfFrame = true;
            StepCoroutines(true);
            _inEndOfFrame = false;
            RunDestroyQueue();
            Input.EndFrame();
            _objects.RemoveAll(o => o._destroyed);
            _behaviours.RemoveAll(b => b._destroyed);

            if (QuitRequested && !_quitRaised)
            {
                _quitRaised = true;
                Application.RaiseQuitting();
            }
        }

        private static void Pace()
        {
            var now = _clock.Elapsed.TotalSeconds;
            if (_nextFrameAt - now > 0.0005)
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(_nextFrameAt - now));
            else if (now - _nextFrameAt > 0.25)
                _nextFrameAt = now;
            _nextFrameAt += FrameSeconds;
        }

        private static void DoLoad()
        {
            var (index, op) = _pendingLoad.Value;
            _pendingLoad = null;
            foreach (var go in _objects.ToList())
                if (!go._destroyed && go.transform.parent == null && !go._dontDestroy)
                    DestroyNow(go);
            _objects.RemoveAll(o => o._destroyed);
            activeSceneIndex = index;
            activeSceneName = _scenes[index].name;

            var first = _objects.Count;
            _building = true;
            try
            {
                _scenes[index].build();
            }
            finally
            {
                _building = false;
            }
            var built = _objects.Skip(first).ToList();
            foreach (var go in built)
                if (!go._destroyed && go._inScene && go.activeInHierarchy)
                    AwakeObject(go);
            op.isDone = true;
        }

        internal static void Register(GameObject go)
        {
            go._inScene = true;
            _objects.Add(go);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is Animator animator) _animators.Add(animator);
            if (!(c is MonoBehaviour mb)) return;
            _behaviours.Add(mb);
            if (_building || !c._go._inScene || !c._go.activeInHierarchy) return;
            AwakeBehaviour(mb);
        }

        private static void AwakeObject(GameObject go)
        {
            foreach (var c in go._components.ToList())
                if (c is MonoBehaviour mb && !mb._destroyed)
                    AwakeBehaviour(mb);
        }

        private static void AwakeBehaviour(MonoBehaviour mb)
        {
            if (!mb._awoken)
            {
                mb._awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabled && !mb._enabledCalled && !mb._destroyed && mb._go.activeInHierarchy)
            {
                mb._enabledCalled = true;
                Call(mb, "OnEnable");
            }
        }

        internal static List<(GameObject go, bool active)> ActiveFlags(GameObject root) =>
            Subtree(root).Select(g => (g, g.activeInHierarchy)).ToList();

        internal static void ActivationChanged(GameObject root, List<(GameObject go, bool active)> before)
        {
            if (_building || !root._inScene) return;
            foreach (var (go, was) in before)
            {
                var now = go.activeInHierarchy;
                if (!was && now)
                {
                    AwakeObject(go);
                }
                else if (was && !now)
                {
                    foreach (var c in go._components.ToList())
                    {
                        if (!(c is MonoBehaviour mb)) continue;
                        _coroutines.RemoveAll(co => co.owner == mb);
                        if (mb._enabledCalled)
                        {
                            mb._enabledCalled = false;
                            Call(mb, "OnDisable");
                        }
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || _building || !mb._go._inScene || !mb._go.activeInHierarchy) return;
            if (mb.enabled)
            {
                AwakeBehaviour(mb);
            }
            else if (mb._enabledCalled)
            {
                mb._enabledCalled = false;
                Call(mb, "OnDisable");
            }
        }

        private static void RunStarts()
        {
            for (var i = 0; i < _behaviours.Count; i++)
            {
                var mb = _behaviours[i];
                if (mb._started || !mb._awoken || mb._destroyed || !mb.isActiveAndEnabled || !mb._go._inScene) continue;
                mb._started = true;
                Call(mb, "Start");
            }
        }

        private static void ForEachBehaviour(string message)
        {
            var count = _behaviours.Count;
            for (var i = 0; i < count; i++)
            {
                var mb = _behaviours[i];
                if (!mb._started || mb._destroyed || !mb.isActiveAndEnabled) continue;
                Call(mb, message);
            }
        }

        /// <summary>Calls a message on a behaviour as the engine does: the method of that name on
        /// the most derived class first, private ones included. Returns whether one was found.</summary>
        public static bool Call(MonoBehaviour mb, string name)
        {
            var method = FindMethod(mb.GetType(), name);
            if (method == null) return false;
            try
            {
                if (method.Invoke(mb, null) is IEnumerator routine)
                    StartCoroutine(mb, routine, name);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }

        /// <summary>The parameterless method of that name, private ones included.</summary>
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (_methods.TryGetValue((type, name), out var found)) return found;
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                found = t.GetMethod(name, flags, Type.EmptyTypes);
            _methods[(type, name)] = found;
            return found;
        }

        internal static IEnumerator InvokeForRoutine(MonoBehaviour mb, string name)
        {
            var method = FindMethod(mb.GetType(), name);
            if (method == null)
            {
                Debug.LogError($"Coroutine '{name}' couldn't be started: no such method on {mb.GetType().Name}");
                return null;
            }
            try
            {
                return method.Invoke(mb, null) as IEnumerator;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (owner._destroyed || !owner._go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine, methodName = name };
            c.stack.Push(routine);
            Advance(c);
            if (!c.done) _coroutines.Add(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in _coroutines.Where(c => c.owner == owner && match(c)).ToList())
            {
                c.done = true;
                _coroutines.Remove(c);
            }
        }

        private static void Advance(Coroutine c)
        {
            while (true)
            {
                var top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return;
                }
                if (c.done) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        c.done = true;
                        return;
                    }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitingOn = y;
                c.resumeAt = y is WaitForSeconds w ? Time.timeAsDouble + w.seconds : 0;
                c.endOfFrameAfter = _inEndOfFrame ? frameCount : frameCount - 1;
                c.readyFrame = frameCount + 1;
                return;
            }
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            foreach (var c in _coroutines.ToList())
            {
                if (c.done || c.owner._destroyed || !c.owner._go.activeInHierarchy)
                {
                    c.done = true;
                    continue;
                }
                var w = c.waitingOn;
                if (endOfFrame)
                {
                    if (!(w is WaitForEndOfFrame) || frameCount <= c.endOfFrameAfter) continue;
                }
                else
                {
                    if (w is WaitForEndOfFrame || frameCount < c.readyFrame) continue;
                    if (w is WaitForSeconds && Time.timeAsDouble + 1e-6 < c.resumeAt) continue;
                    if (w is Coroutine other && !other.done) continue;
                    if (w is AsyncOperation op && !op.isDone) continue;
                }
                c.waitingOn = null;
                Advance(c);
            }
            _coroutines.RemoveAll(c => c.done);
        }

        internal static void QueueDestroy(Object obj, float t)
        {
            if (obj == null) return;
            _destroyQueue.Add((obj, Time.timeAsDouble + t));
        }

        private static void RunDestroyQueue()
        {
            var due = _destroyQueue.Where(d => d.due <= Time.timeAsDouble + 1e-6).ToList();
            _destroyQueue.RemoveAll(d => d.due <= Time.timeAsDouble + 1e-6);
            foreach (var (obj, _) in due)
            {
                if (obj._destroyed) continue;
                if (obj is GameObject go) DestroyNow(go);
                else if (obj is Component c) DestroyComponent(c);
            }
        }

        private static void DestroyNow(GameObject root)
        {
            var tree = Subtree(root).ToList();
            foreach (var go in tree)
                foreach (var c in go._components.ToList())
                    DestroyComponent(c);
            foreach (var go in tree) go._destroyed = true;
            root.transform._parent?._children.Remove(root.transform);
        }

        private static void DestroyComponent(Component c)
        {
            if (c._destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb._enabledCalled)
                {
                    mb._enabledCalled = false;
                    Call(mb, "OnDisable");
                }
                if (mb._awoken) Call(mb, "OnDestroy");
                _coroutines.RemoveAll(co => co.owner == mb);
            }
            c._destroyed = true;
            if (!(c is Transform)) c._go._components.Remove(c);
            if (c is Animator a) _animators.Remove(a);
        }

        internal static IEnumerable<GameObject> Subtree(GameObject root)
        {
            yield return root;
            foreach (var child in root.transform._children.ToList())
                foreach (var go in Subtree(child._go))
                    yield return go;
        }

        internal static T Instantiate<T>(T original, Transform parent, bool worldStays, (Vector3 pos, Quaternion rot)? place) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(GameObject from, GameObject to)>();
            var clone = CloneTree(sourceRoot, map, pairs);
            clone.name = sourceRoot.name + "(Clone)";
            foreach (var (from, to) in pairs)
                for (var i = 0; i < from._components.Count; i++)
                    CopyFields(from._components[i], to._components[i], map);

            clone.transform.localPosition = sourceRoot.transform.position;
            clone.transform.localRotation = sourceRoot.transform.rotation;
            if (place != null)
            {
                clone.transform.SetParent(parent, false);
                clone.transform.position = place.Value.pos;
                clone.transform.rotation = place.Value.rot;
            }
            else if (parent != null)
            {
                if (!worldStays) clone.transform.localPosition = sourceRoot.transform.localPosition;
                clone.transform.SetParent(parent, worldStays);
            }

            if (!_building)
                foreach (var (_, to) in pairs)
                    if (!to._destroyed && to.activeInHierarchy)
                        AwakeObject(to);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject from, Dictionary<Object, Object> map, List<(GameObject, GameObject)> pairs)
        {
            var rect = from.transform is RectTransform;
            var to = rect ? new GameObject(from.name, typeof(RectTransform)) : new GameObject(from.name);
            to._activeSelf = from._activeSelf;
            to.layer = from.layer;
            to.tag = from.tag;
            map[from] = to;
            map[from.transform] = to.transform;
            pairs.Add((from, to));
            foreach (var c in from._components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy._go = to;
                to._components.Add(copy);
                if (copy is MonoBehaviour mb) _behaviours.Add(mb);
                if (copy is Animator an) _animators.Add(an);
                map[c] = copy;
            }
            foreach (var child in from.transform._children)
            {
                var childCopy = CloneTree(child._go, map, pairs);
                childCopy.transform._parent = to.transform;
                to.transform._children.Add(childCopy.transform);
            }
            return to;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Transform ft)
            {
                var tt = (Transform)to;
                tt.localPosition = ft.localPosition;
                tt.localRotation = ft.localRotation;
                tt.localScale = ft.localScale;
                if (ft is RectTransform fr && tt is RectTransform tr) tr.sizeDelta = fr.sizeDelta;
                return;
            }
            if (from is Behaviour fb) ((Behaviour)to).enabled = fb.enabled;
            var stubs = typeof(Object).Assembly;
            for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // Every public field is copied whatever its type, dictionaries included, while
                    // Unity serializes no dictionary, so there the clone keeps the value its own
                    // initializer gave.
                    var serialized = t.Assembly == stubs || f.IsPublic || f.IsDefined(typeof(SerializeField), false);
                    if (!serialized || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly && t.Assembly != stubs) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Events.UnityEventBase e:
                    return e.CloneWith(x => (Object)Remap(x, map));
                case string _:
                    return value;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (var i = 0; i < a.Length; i++) arr.SetValue(Remap(a.GetValue(i), map), i);
                    return arr;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(Remap(item, map));
                    return newList;
                case IDictionary dict when value.GetType().IsGenericType:
                    var newDict = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry entry in dict) newDict[entry.Key] = entry.Value;
                    return newDict;
                // Other reference values, instances of [Serializable] classes among them, are
                // shared with the original, whereas Unity's Instantiate gives the clone its own
                // copy of each.
                default:
                    return value;
            }
        }
    }
}
