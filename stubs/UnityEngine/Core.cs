// Stand-in for Unity's core statics: Time (a fixed 1/60 s step), Debug (standard output),
// Application (paths of the checkout), Screen, Cursor and the attributes the scripts carry.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        private static float _timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// realtimeSinceStartup moves only when Step advances the clock, one fixed frame at a time,
        /// and stands still within a frame. Unity reads it from the wall clock, so it keeps moving
        /// during a frame.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; private set; }
        public static float timeScale { get => _timeScale; set => _timeScale = Math.Max(0f, value); }

        internal static void Reset() { deltaTime = unscaledDeltaTime = time = unscaledTime = 0f; frameCount = 0; _timeScale = 1f; }
        internal static void Advance()
        {
            // Every frame lasts exactly Engine.FrameTime (1/60 s) of unscaled time, however long
            // the frame really took. In Unity the frame's length is measured, so deltaTime varies
            // from frame to frame.
            unscaledDeltaTime = Internal.Engine.FrameTime;
            deltaTime = unscaledDeltaTime * _timeScale;
            time += deltaTime;
            unscaledTime += unscaledDeltaTime;
            frameCount++;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Every line goes here too, so tests can read what the program logged.</summary>
        public static event Action<LogType, string> Logged;
        private static void Write(LogType type, string text)
        {
            string prefix = type == LogType.Warning ? "Warning: " : type == LogType.Error || type == LogType.Exception ? "Error: " : "";
            Console.WriteLine(prefix + text?.Replace("\r", "").Replace("\n", " | "));
            Logged?.Invoke(type, text);
        }
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogException(Exception e) => Write(LogType.Exception, e?.ToString());
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        private static string _root;
        private static string _persistent;
        /// <summary>The checkout's root: the folder holding src/Program.csproj above the running program.</summary>
        public static string RootPath
        {
            get
            {
                if (_root != null) return _root;
                for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                    if (File.Exists(Path.Combine(d.FullName, "src", "Program.csproj"))) return _root = d.FullName;
                // Built into an artifacts folder outside the checkout: the checkout it was built from.
                foreach (var m in typeof(Application).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyMetadataAttribute), false))
                    if (m is System.Reflection.AssemblyMetadataAttribute a && a.Key == "CheckoutRoot" && File.Exists(Path.Combine(a.Value, "src", "Program.csproj"))) return _root = a.Value;
                return _root = Directory.GetCurrentDirectory();
            }
        }
        public static string dataPath => Path.Combine(RootPath, "src");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        /// <summary>A per-user folder outside the checkout; tests point it at a fresh folder.</summary>
        public static string persistentDataPath
        {
            get => _persistent ??= Environment.GetEnvironmentVariable("PROGRAM_USER_DATA")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Program");
            set => _persistent = value;
        }
        /// <summary>
        /// The version is a fixed string here. Unity's Application.version returns the version set
        /// in the project's player settings.
        /// </summary>
        public static string version => "1.4";
        /// <summary>
        /// This property can be set here and starts at the local-network value. Unity's is
        /// read-only and reports the device's actual network state.
        /// </summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void Quit() => Quit(0);
        /// <summary>
        /// The exit code is ignored and the process keeps running. The call only logs and sets
        /// Engine.QuitRequested, which stops Engine.Frames from stepping further, whereas Unity's
        /// player shuts down.
        /// </summary>
        public static void Quit(int exitCode)
        {
            Debug.Log("Application.Quit");
            Internal.Engine.QuitRequested = true;
        }
    }

    public struct Resolution
    {
        public int width, height;
        public RefreshRate refreshRateRatio;
    }
    public struct RefreshRate { public uint numerator, denominator; }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    #region Attributes

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// The header, tooltip and range constructors drop their arguments here. Unity's attributes
    /// keep them in public fields (header, tooltip, min and max).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.All)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Method)] public class ContextMenu : Attribute { public ContextMenu(string name) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type a, Type b) { m_Type0 = a; m_Type1 = b; }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute() : this(RuntimeInitializeLoadType.AfterSceneLoad) { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    #endregion
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public Scene(string name) { this.name = name; }
        public string name { get; }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        internal static void ResetEvents() { sceneLoaded = null; }
        internal static void RaiseLoaded(Scene s, LoadSceneMode m) => sceneLoaded?.Invoke(s, m);
        public static Scene GetActiveScene() => new Scene(Internal.Engine.ActiveSceneName);
        public static void LoadScene(string sceneName) => Internal.Engine.LoadScene(sceneName);
    }
}
