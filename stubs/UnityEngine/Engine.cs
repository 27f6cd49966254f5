// Stand-in engine entry point, core part (not an engine type): scenes, the frame loop, object lifetime, messages, coroutines and copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    /// <summary>Lets the host and the tests load scenes, step frames and hand in input.</summary>
    public static partial class Engine
    {
        /// <summary>The simulated time of one frame, in seconds.</summary>
        public static float FrameTime { get; set; } = 1f / 30f;

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Touches for the next frame (Input.touches); cleared when that frame takes them.</summary>
        public static readonly List<Touch> Touches = new List<Touch>();

        /// <summary>Every Debug line so far, with its "[W] "/"[E] " prefix.</summary>
        public static readonly List<string> LogLines = new List<string>();

        /// <summary>Every address given to Application.OpenURL.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        internal static readonly List<GameObject> Roots = new List<GameObject>();
        internal static readonly List<Component> Tickers = new List<Component>();
        internal static readonly HashSet<KeyCode> pressedKeys = new HashSet<KeyCode>();
        internal static float time;
        internal static float away;
        internal static string ActiveScene = "";
        internal static int assetDepth;

        private static int frame;
        private static int batchDepth;
        private static readonly List<Component> batch = new List<Component>();
        private static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly List<AsyncOperation> pendingOps = new List<AsyncOperation>();
        private static string pendingScene;
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static bool BuildingAsset { get { return assetDepth > 0; } }

        private sealed class Routine
        {
            public MonoBehaviour owner;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public readonly Coroutine handle = new Coroutine();
            public object wait;
            public int steppedFrame;
        }

        /// <summary>Registers a scene: build creates its root objects; Awake/OnEnable follow once it returns.</summary>
        public static void RegisterScene(string _name, Action _build)
        {
            scenes[_name] = _build;
        }

        /// <summary>Loads a registered scene now: every root object not kept by DontDestroyOnLoad goes first.</summary>
        public static void LoadScene(string _name)
        {
            if (!scenes.TryGetValue(_name, out Action build))
            {
                throw new ArgumentException("Scene not registered: " + _name);
            }
            FlushDestroy();
            foreach (GameObject root in Roots.ToArray())
            {
                if (!root.keepOnLoad)
                {
                    DestroyTree(root);
                }
            }
            live.RemoveAll(m => m.destroyed);
            ActiveScene = _name;
            BeginBatch();
            build();
            EndBatch(true);
        }

        /// <summary>A prefab asset: no engine messages, in no scene; Instantiate makes live copies. Build its children with Prefab too.</summary>
        public static GameObject Prefab(string _name)
        {
            assetDepth++;
            try
            {
                return new GameObject(_name);
            }
            finally
            {
                assetDepth--;
            }
        }

        public static void Step(int _frames = 1)
        {
            for (int i = 0; i < _frames; i++)
            {
                Frame();
            }
        }

        /// <summary>Steps as many frames as the seconds take (rounded up).</summary>
        public static void RunFor(float _seconds)
        {
            Step((int)Math.Ceiling(_seconds / FrameTime - 1e-4));
        }

        /// <summary>Lets real time pass with no frame, as in the background between two pauses: Time.realtimeSinceStartup moves on.</summary>
        public static void PassRealTime(float _seconds)
        {
            away += _seconds;
        }

        /// <summary>Sends OnApplicationPause(paused) to every live script on an active object.</summary>
        public static void Pause(bool _paused)
        {
            foreach (MonoBehaviour mb in live.ToArray())
            {
                if (!mb.destroyed && mb.gameObject.activeInHierarchy)
                {
                    Send(mb, "OnApplicationPause", _paused);
                }
            }
        }

        /// <summary>The key reads as down in the next frame and as released in the one after.</summary>
        public static void PressKey(KeyCode _key)
        {
            pressedKeys.Add(_key);
        }

        /// <summary>Destroys every object and forgets scenes, loaded assets, input, logs and time.</summary>
        public static void Reset()
        {
            destroyQueue.Clear();
            foreach (GameObject root in Roots.ToArray())
            {
                DestroyTree(root);
            }
            Roots.Clear();
            live.Clear();
            routines.Clear();
            batch.Clear();
            batchDepth = 0;
            assetDepth = 0;
            scenes.Clear();
            pendingOps.Clear();
            pendingScene = null;
            ActiveScene = "";
            Tickers.Clear();
            Touches.Clear();
            pressedKeys.Clear();
            Input.Clear();
            Physics.Clear();
            Resources.Clear();
            LogLines.Clear();
            OpenedUrls.Clear();
            time = 0f;
            away = 0f;
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            frame = 0;
            FrameTime = 1f / 30f;
            QuitRequested = false;
            // The services start anew too, as in a new run of the program.
            UnityEngine.Advertisements.Advertisement.isInitialized = false;
            Facebook.Unity.FB.IsInitialized = false;
            nextPurchasePaid = false;
        }

        private static void Frame()
        {
            frame++;
            // Game time moves by the fixed FrameTime every frame, unlike Unity, where the step
            // follows real time.
            time += FrameTime;
            Input.BeginFrame();
            for (bool again = true; again;)
            {
                again = false;
                foreach (MonoBehaviour mb in live.ToArray())
                {
                    if (!mb.started && Runs(mb))
                    {
                        mb.started = true;
                        again = true;
                        Send(mb, "Start");
                    }
                }
            }
            SendAll("Update");
            ResumeRoutines(false);
            // Trigger messages are sent here, once a frame after Update and the coroutines it
            // resumes, unlike Unity, which sends them from its physics step before Update.
            Physics.StepTriggers();
            foreach (Component c in Tickers.ToArray())
            {
                if (c.destroyed || c.gameObject.isAsset)
                {
                    continue;
                }
                bool active = c.gameObject.activeInHierarchy;
                if (c is Animation a && active && a.enabled)
                {
                    a.Tick(FrameTime);
                }
                else if (c is ParticleSystem p)
                {
                    p.Tick(FrameTime, active);
                }
            }
            SendAll("LateUpdate");
            ResumeRoutines(true);
            FlushDestroy();
            if (pendingScene != null)
            {
                string next = pendingScene;
                pendingScene = null;
                // A scene asked for with LoadSceneAsync loads all at once here, at the end of the
                // frame after LateUpdate and the queued destroys, and every pending operation
                // turns done only after that; a later request in the same frame replaces the
                // earlier one. Unity loads such a scene in the background, usually over several
                // frames.
                LoadScene(next);
                foreach (AsyncOperation op in pendingOps)
                {
                    op.done = true;
                }
                pendingOps.Clear();
            }
        }

        private static bool Runs(MonoBehaviour _mb)
        {
            return !_mb.destroyed && _mb.enabled && _mb.gameObject.activeInHierarchy;
        }

        private static void SendAll(string _message)
        {
            foreach (MonoBehaviour mb in live.ToArray())
            {
                if (mb.started && Runs(mb))
                {
                    Send(mb, _message);
                }
            }
        }

        internal static AsyncOperation LoadSceneAsync(string _name)
        {
            if (!scenes.ContainsKey(_name))
            {
                Debug.LogError("Scene '" + _name + "' couldn't be loaded because it has not been registered");
                return null;
            }
            pendingScene = _name;
            AsyncOperation op = new AsyncOperation();
            pendingOps.Add(op);
            return op;
        }

        // ---- messages ----

        private static void Send(MonoBehaviour _mb, string _name, params object[] _args)
        {
            Type type = _mb.GetType();
            if (!messages.TryGetValue((type, _name), out MethodInfo method))
            {
                Type[] sig = _args.Length == 0 ? Type.EmptyTypes : new[] { _args[0] is bool ? typeof(bool) : typeof(Collider) };
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                        | BindingFlags.DeclaredOnly, null, sig, null);
                }
                messages[(type, _name)] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                // Any message method here that returns an IEnumerator, Update included, runs as a
                // coroutine; Unity lets only some messages, such as Start, be coroutines.
                if (method.Invoke(_mb, _args) is IEnumerator routine)
                {
                    StartCoroutine(_mb, routine);
                }
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
            }
        }

        private static void LogException(Exception _e)
        {
            Debug.LogError(_e.ToString());
        }

        internal static void SendTrigger(Collider _self, Collider _other)
        {
            foreach (Component c in _self.gameObject.components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
                {
                    Send(mb, "OnTriggerEnter", _other);
                }
            }
        }

        // ---- lifetime ----

        private static void BeginBatch()
        {
            batchDepth++;
        }

        /// <summary>Ends a build: optionally fills the placeholders of what was built, then wakes its active scripts in creation order.</summary>
        private static void EndBatch(bool _fill)
        {
            if (batchDepth == 1 && _fill)
            {
                for (int i = 0; i < batch.Count; i++)
                {
                    Serial.FillComponent(batch[i]);
                }
            }
            if (--batchDepth > 0)
            {
                return;
            }
            Component[] built = batch.ToArray();
            batch.Clear();
            foreach (Component c in built)
            {
                if (c is MonoBehaviour mb)
                {
                    mb.pending = false;
                }
            }
            foreach (Component c in built)
            {
                if (c is MonoBehaviour mb && !mb.destroyed && mb.gameObject.activeInHierarchy)
                {
                    Wake(mb);
                }
            }
        }

        internal static void ComponentAdded(Component _c)
        {
            if (_c.gameObject.isAsset)
            {
                return;
            }
            if (batchDepth > 0)
            {
                batch.Add(_c);
                if (_c is MonoBehaviour pending)
                {
                    pending.pending = true;
                }
                return;
            }
            if (_c is MonoBehaviour mb && _c.gameObject.activeInHierarchy)
            {
                Wake(mb);
            }
        }

        private static void Wake(MonoBehaviour _mb)
        {
            if (_mb.awoken || _mb.destroyed)
            {
                return;
            }
            _mb.awoken = true;
            live.Add(_mb);
            Send(_mb, "Awake");
            if (!_mb.destroyed && _mb.enabled && !_mb.onEnableSent && _mb.gameObject.activeInHierarchy)
            {
                _mb.onEnableSent = true;
                Send(_mb, "OnEnable");
            }
        }

        /// <summary>The object's active state in the hierarchy changed: wakes, enables or disables its scripts and its children's.</summary>
        internal static void ActivationChanged(GameObject _go, bool _active)
        {
            if (_go.isAsset)
            {
                return;
            }
            foreach (Component c in _go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed || mb.pending || _go.activeInHierarchy != _active)
                {
                    continue;
                }
                if (_active && !mb.awoken)
                {
                    Wake(mb);
                }
                else if (_active && mb.enabled && !mb.onEnableSent)
                {
                    mb.onEnableSent = true;
                    Send(mb, "OnEnable");
                }
                else if (!_active)
                {
                    StopRoutines(mb);
                    if (mb.onEnableSent)
                    {
                        mb.onEnableSent = false;
                        Send(mb, "OnDisable");
                    }
                }
            }
            foreach (Transform child in _go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    ActivationChanged(child.gameObject, _active);
                }
            }
        }

        internal static void EnabledChanged(Behaviour _b)
        {
            if (!(_b is MonoBehaviour mb) || !mb.awoken || mb.destroyed || !mb.gameObject.activeInHierarchy)
            {
                return;
            }
            if (mb.enabled && !mb.onEnableSent)
            {
                mb.onEnableSent = true;
                Send(mb, "OnEnable");
            }
            else if (!mb.enabled && mb.onEnableSent)
            {
                mb.onEnableSent = false;
                Send(mb, "OnDisable");
            }
        }

        internal static void KeepOnLoad(Object _obj)
        {
            GameObject go = _obj as GameObject ?? (_obj as Component)?.gameObject;
            if (!go)
            {
                return;
            }
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.keepOnLoad = true;
        }

        internal static void QueueDestroy(Object _obj)
        {
            if (!_obj || destroyQueue.Contains(_obj))
            {
                return;
            }
            GameObject go = _obj as GameObject ?? (_obj as Component)?.gameObject;
            if (go != null && go.isAsset)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            destroyQueue.Add(_obj);
        }

        private static void FlushDestroy()
        {
            while (destroyQueue.Count > 0)
            {
                Object obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                if (!obj)
                {
                    continue;
                }
                if (obj is GameObject go)
                {
                    DestroyTree(go);
                }
                else if (obj is Transform)
                {
                    Debug.LogError("Destroying the transform component is not allowed.");
                }
                else if (obj is Component c)
                {
                    DestroyComponent(c);
                    c.gameObject.components.Remove(c);
                }
                else
                {
                    obj.destroyed = true;
                }
            }
            live.RemoveAll(m => m.destroyed);
            Tickers.RemoveAll(c => c.destroyed);
        }

        private static void DestroyTree(GameObject _go)
        {
            if (_go.destroyed)
            {
                return;
            }
            foreach (Component c in _go.components.ToArray())
            {
                DestroyComponent(c);
            }
            foreach (Transform child in _go.transform.children.ToArray())
            {
                DestroyTree(child.gameObject);
            }
            _go.destroyed = true;
            Transform parent = _go.transform.parent;
            if (parent != null)
            {
                parent.children.Remove(_go.transform);
            }
            else
            {
                Roots.Remove(_go);
            }
        }

        private static void DestroyComponent(Component _c)
        {
            if (_c.destroyed)
            {
                return;
            }
            if (_c is MonoBehaviour mb)
            {
                StopRoutines(mb);
                if (mb.onEnableSent)
                {
                    mb.onEnableSent = false;
                    Send(mb, "OnDisable");
                }
                if (mb.awoken)
                {
                    Send(mb, "OnDestroy");
                }
            }
            _c.destroyed = true;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour _owner, IEnumerator _routine)
        {
            if (_routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!_owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + _owner.name + "' is inactive!", _owner);
                return null;
            }
            Routine r = new Routine { owner = _owner };
            r.stack.Push(_routine);
            routines.Add(r);
            Advance(r);
            return r.handle;
        }

        /// <summary>Runs the coroutine to its next wait; a yielded IEnumerator runs nested at once.</summary>
        private static void Advance(Routine _r)
        {
            _r.steppedFrame = frame;
            _r.wait = null;
            while (!_r.handle.finished)
            {
                if (_r.stack.Count == 0)
                {
                    Finish(_r);
                    return;
                }
                IEnumerator top = _r.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e);
                    Finish(_r);
                    return;
                }
                if (!more)
                {
                    _r.stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    _r.stack.Push(nested);
                    continue;
                }
                _r.wait = current;
                return;
            }
        }

        private static bool Ready(Routine _r, bool _endOfFrame)
        {
            if (_r.wait is WaitForEndOfFrame)
            {
                return _endOfFrame;
            }
            if (_endOfFrame || _r.steppedFrame == frame)
            {
                return false;
            }
            switch (_r.wait)
            {
                case Coroutine c:
                    return c.finished;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return true;
            }
        }

        private static void ResumeRoutines(bool _endOfFrame)
        {
            foreach (Routine r in routines.ToArray())
            {
                if (r.handle.finished)
                {
                    continue;
                }
                if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy)
                {
                    Finish(r);
                }
                else if (Ready(r, _endOfFrame))
                {
                    Advance(r);
                }
            }
            routines.RemoveAll(r => r.handle.finished);
        }

        private static void Finish(Routine _r)
        {
            _r.handle.finished = true;
        }

        private static void StopRoutines(MonoBehaviour _mb)
        {
            foreach (Routine r in routines)
            {
                if (r.owner == (object)_mb)
                {
                    Finish(r);
                }
            }
        }

        // ---- copies ----

        /// <summary>Copies the original's GameObject with its children, serialized fields and remapped inner references.</summary>
        internal static T Instantiate<T>(T _original, Vector3 _position, Quaternion _rotation) where T : Object
        {
            GameObject src = _original as GameObject ?? (_original as Component)?.gameObject;
            if (!src)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (src.isAsset)
            {
                Serial.FillPrefab(src.transform.root.gameObject);
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            Serial.Callbacks(src, true);
            BeginBatch();
            GameObject copy = CloneTree(src, null, map);
            copy.name = src.name + "(Clone)";
            copy.transform.position = _position;
            copy.transform.rotation = _rotation;
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    Serial.CopyFields(pair.Key, pair.Value, map);
                }
            }
            Serial.Callbacks(copy, false);
            EndBatch(false);
            return _original is GameObject ? (T)(Object)copy : (T)map[_original];
        }

        private static GameObject CloneTree(GameObject _src, Transform _parent, Dictionary<Object, Object> _map)
        {
            GameObject go = new GameObject(_src.name);
            _map[_src] = go;
            go.layer = _src.layer;
            go.activeSelfFlag = _src.activeSelfFlag;
            Transform st = _src.transform;
            if (st is RectTransform rt)
            {
                // Of a RectTransform only sizeDelta is carried over, besides the local position,
                // rotation and scale set below, unlike Unity, which copies the whole transform.
                go.transform.ReplaceWith(new RectTransform());
                ((RectTransform)go.transform).sizeDelta = rt.sizeDelta;
            }
            _map[st] = go.transform;
            if (_parent != null)
            {
                go.transform.SetParent(_parent, false);
            }
            go.transform.localPosition = st.localPosition;
            go.transform.localRotation = st.localRotation;
            go.transform.localScale = st.localScale;
            foreach (Component c in _src.components.ToArray())
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                Component n = (Component)Serial.Create(c.GetType());
                n.owner = go;
                n.filled = true;
                if (c is Behaviour b)
                {
                    ((Behaviour)n).enabledFlag = b.enabledFlag;
                }
                go.components.Add(n);
                _map[c] = n;
                ComponentAdded(n);
            }
            foreach (Transform child in st.children.ToArray())
            {
                CloneTree(child.gameObject, go.transform, _map);
            }
            return go;
        }
    }
}
