// Plain stand-in of the Unity engine's script base class, coroutines, attributes and the
// static services the scripts call (time, input, screen, application, logging, scenes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Player.StartRoutine(this, routine);
        public void StopCoroutine(IEnumerator routine) => Player.StopRoutines(this, routine);
        public void StopAllCoroutines() => Player.StopRoutines(this, null);
        public static void print(object message) => Debug.Log(message);

        internal override void Cloned(Dictionary<Object, Object> map) { awoken = false; started = false; }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal object wait;
        internal float until;
        internal int yieldFrame;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public static class Time
    {
        internal static float frameDelta, timeField;
        internal static bool inFixedStep;
        /// <summary>
        /// A constant here, so it cannot be set; in Unity fixedDeltaTime is a settable property
        /// whose default is also 0.02.
        /// </summary>
        public const float fixedDeltaTime = 0.02f;
        /// <summary>Inside FixedUpdate this is the fixed step, as in the engine.</summary>
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float time => timeField;
    }

    public static class Screen
    {
        static int Setting(string name, int fallback) =>
            int.TryParse(Environment.GetEnvironmentVariable(name), out int v) ? v : fallback;
        /// <summary>As in the engine, the size can only be read on the main thread.</summary>
        static int MainThreadOnly(int value) =>
            Player.OnMainThread ? value : throw new InvalidOperationException("Screen can only be called from the main thread.");
        /// <summary>1920x1080 at 96 dpi unless SCREEN_WIDTH, SCREEN_HEIGHT or SCREEN_DPI say otherwise.</summary>
        public static int width => MainThreadOnly(Setting("SCREEN_WIDTH", 1920));
        public static int height => MainThreadOnly(Setting("SCREEN_HEIGHT", 1080));
        public static float dpi => Setting("SCREEN_DPI", 96);
    }

    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        public static bool visible = true;
        /// <summary>
        /// Does nothing here; Unity replaces the cursor image with the given texture.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class Application
    {
        /// <summary>The data folder, "Game_Data" in the current directory, as in a Windows build.</summary>
        public static string dataPath => Path.Combine(Directory.GetCurrentDirectory(), "Game_Data");
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";
        /// <summary>
        /// A folder beside Game_Data in the current directory; Unity's persistentDataPath is a
        /// per-user folder chosen by platform, company and product name.
        /// </summary>
        public static string persistentDataPath => Path.Combine(Path.GetDirectoryName(dataPath), "PersistentData");
        /// <summary>
        /// Only sets Player.quitRequested; Unity's Quit ends the player.
        /// </summary>
        public static void Quit() => Player.quitRequested = true;
    }

    public static class Debug
    {
        static readonly object gate = new object();
        static void Write(string line) { lock (gate) Console.Out.WriteLine(line); }
        public static void Log(object message) => Write(message?.ToString() ?? "Null");
        /// <summary>
        /// The context object is ignored; in Unity it lets the Editor select that object from the
        /// console entry.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogError(object message) => Write("[Error] " + message);
        public static void LogException(Exception e) => Write("[Exception] " + e);
    }

    public static class SystemInfo
    {
        static string Proc(string file, string key) =>
            File.ReadLines(file).Where(l => l.StartsWith(key)).Select(l => l.Substring(l.IndexOf(':') + 1).Trim()).FirstOrDefault() ?? "";
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static string processorType => Proc("/proc/cpuinfo", "model name");
        /// <summary>This stand-in renders nothing, so it reports no graphics device, as a headless player does.</summary>
        public static string graphicsDeviceName => "Null Device";
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
        public static int systemMemorySize => (int)(long.Parse(Proc("/proc/meminfo", "MemTotal").Split(' ')[0]) / 1024);
    }

    public enum KeyCode
    {
        /// <summary>
        /// Numbered from 0 in this order, unlike Unity, where for example Space is 32 and A is 97,
        /// so an int cast to KeyCode names another key here.
        /// </summary>
        None, Space, Escape, UpArrow, DownArrow, LeftArrow, RightArrow, Return,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        internal static bool mouseDown;
        public static Vector3 mousePosition;
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        /// <summary>
        /// Only button 0 can ever report a press here; Unity also tracks the right and middle
        /// buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4 }
}

namespace UnityEngine.SceneManagement
{
    internal class SceneData
    {
        public string name;
        public int buildIndex;
        public bool unloaded;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        /// <summary>Null once the scene has been replaced, as the engine reports it.</summary>
        public string name => data == null || data.unloaded ? null : data.name;
        public int buildIndex => data?.buildIndex ?? -1;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, Scene> activeSceneChanged;
        internal static void RaiseActiveSceneChanged(Scene previous, Scene next) => activeSceneChanged?.Invoke(previous, next);
        public static Scene GetActiveScene() => new Scene(Player.activeScene);
        public static void LoadScene(string sceneName) => Player.pendingScene = sceneName;
    }
}
