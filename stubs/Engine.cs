// Stand-in for Unity (UnityEngine): the player loop, time, input, storage and the other engine
// services that the scripts in src/ call, written from those callers. Not the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// The player loop and the hooks by which the host (example/) drives it: frames, keys, the
    /// pointer, pausing. Unity keeps these inside the player; they are not Unity's API.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<GameObject> pendingDestroy = new List<GameObject>();
        internal static readonly List<Awaitable> waiting = new List<Awaitable>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static double clock;
        static readonly Queue<(SendOrPostCallback, object)> posted = new Queue<(SendOrPostCallback, object)>();
        static readonly LoopContext context = new LoopContext();
        static readonly Dictionary<(Type, string), MethodInfo> magic = new Dictionary<(Type, string), MethodInfo>();

        public static bool quitRequested { get; set; }

        /// <summary>
        /// One frame: Start for behaviours not yet started, Update, the Awaitables that are due,
        /// the end of the frame (EndOfFrame waits, then Destroy), then the layout.
        /// </summary>
        public static void Frame()
        {
            Enter();
            clock += Time.deltaTime;
            // Behaviours that a Start creates start in the same frame.
            for (MonoBehaviour b; (b = behaviours.FirstOrDefault(x => x.enabledNow && !x.started)) != null;)
            {
                b.started = true;
                Send(b, "Start");
            }
            foreach (var b in behaviours.ToArray())
                if (b.enabledNow && b.started) Send(b, "Update");
            Resume(a => !a.endOfFrame && (a.due <= clock + 1e-9 || a.token.IsCancellationRequested));
            Resume(a => a.endOfFrame);
            foreach (var go in pendingDestroy.ToArray()) DestroyNow(go);
            pendingDestroy.Clear();
            foreach (var group in behaviours.OfType<UI.VerticalLayoutGroup>().ToArray())
                if (group.enabledNow) group.Rebuild();
            keysDown.Clear();
        }

        /// <summary>Runs frames until that much time has passed.</summary>
        public static void Wait(float seconds)
        {
            for (double end = clock + seconds - 1e-9; clock < end;) Frame();
        }

        /// <summary>The key is down for the next frame.</summary>
        public static void PressKey(KeyCode key) => keysDown.Add(key);

        public static void MovePointer(Vector2 screenPosition) => Input.mousePosition = new Vector3(screenPosition.x, screenPosition.y, 0);

        /// <summary>The app goes to the background (true) or comes back (false).</summary>
        public static void ApplicationPause(bool paused)
        {
            foreach (var b in behaviours.ToArray())
                if (b.enabledNow) Send(b, "OnApplicationPause", paused);
        }

        /// <summary>
        /// Runs an engine call on the frame loop's context; an exception that escapes it is written
        /// to stderr and the loop goes on, as Unity logs it.
        /// </summary>
        public static void Run(Action action)
        {
            Enter();
            try { action(); }
            catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); }
            catch (Exception e) { Console.Error.WriteLine(e); }
            while (posted.Count > 0)
            {
                var (callback, state) = posted.Dequeue();
                Run(() => callback(state));
            }
        }

        static void Enter()
        {
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
        }

        internal static void Send(MonoBehaviour b, string method, params object[] args)
        {
            Type type = b.GetType();
            if (!magic.TryGetValue((type, method), out MethodInfo m))
                magic[(type, method)] = m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null) Run(() => m.Invoke(b, args));
        }

        static void Resume(Func<Awaitable, bool> due)
        {
            foreach (var a in waiting.Where(due).ToArray())
            {
                waiting.Remove(a);
                Run(a.Complete);
            }
        }

        static void DestroyNow(GameObject go)
        {
            if (go.destroyed) return;
            go.transform.SetParent(null, false);
            Kill(go);
        }

        static void Kill(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray()) Kill(child.gameObject);
            foreach (Component c in go.components)
            {
                if (c is MonoBehaviour b)
                {
                    b.Disable();
                    if (b.awoken) Send(b, "OnDestroy");
                    b.destroyToken.Cancel();
                    behaviours.Remove(b);
                }
                c.destroyed = true;
            }
            go.destroyed = true;
        }

        // Continuations of async methods, and exceptions that escape async void methods, come
        // back to the frame loop.
        sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));
        }
    }

    public class Awaitable : INotifyCompletion
    {
        internal double due;
        internal bool endOfFrame, done;
        internal CancellationToken token;
        Action continuation;

        /// <summary>Due by the stand-in's own clock, which frames advance.</summary>
        public static Awaitable WaitForSecondsAsync(float seconds, CancellationToken cancellationToken = default)
            => Wait(new Awaitable { due = Engine.clock + seconds, token = cancellationToken });

        public static Awaitable EndOfFrameAsync() => Wait(new Awaitable { endOfFrame = true });

        static Awaitable Wait(Awaitable a)
        {
            Engine.waiting.Add(a);
            return a;
        }

        public Awaitable GetAwaiter() => this;
        public bool IsCompleted => done;
        public void OnCompleted(Action c) => continuation = c;
        public void GetResult() => token.ThrowIfCancellationRequested();

        internal void Complete()
        {
            done = true;
            continuation?.Invoke();
        }
    }

    public static class Time
    {
        /// <summary>Every frame is 1/64 s, which floats add up exactly.</summary>
        public static float deltaTime => 1f / 64;
    }

    public enum KeyCode { Return, KeypadEnter }

    public static class Input
    {
        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKeyDown(KeyCode key) => Engine.keysDown.Contains(key);
    }

    public static class Screen
    {
        // There is no window here to size.
        public static void SetResolution(int width, int height, bool fullscreen) { }
    }

    public static class Application
    {
        public static void Quit() => Engine.quitRequested = true;
    }

    public static class GUIUtility
    {
        /// <summary>The clipboard, held in memory.</summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    /// <summary>Kept in PlayerPrefs.json in the working folder, written at each change.</summary>
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.json";

        static Dictionary<string, string> Read() => File.Exists(FileName)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FileName))
            : new Dictionary<string, string>();

        public static bool HasKey(string key) => Read().ContainsKey(key);
        public static string GetString(string key) => Read().TryGetValue(key, out string value) ? value : "";

        public static void SetString(string key, string value)
        {
            var prefs = Read();
            prefs[key] = value;
            File.WriteAllText(FileName, JsonConvert.SerializeObject(prefs));
        }

        public static void Save() { } // SetString has written the file already.
    }

    /// <summary>Public fields only, as Unity's; handed on to Newtonsoft.Json. Malformed JSON throws.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
            => JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);

        sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
                => type.GetFields(BindingFlags.Instance | BindingFlags.Public).Cast<MemberInfo>().ToList();
        }
    }
}
