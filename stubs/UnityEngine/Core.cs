// Stand-in for the rest of the UnityEngine core the game uses (no Unity on this machine): time, logging,
// application and screen settings, attributes, ScriptableObject, plain assets and the drawing calls
// (which draw nothing).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float dt)
        {
            deltaTime = dt;
            time += dt;
            frameCount++;
        }

        internal static void Reset()
        {
            deltaTime = 0f;
            time = 0f;
            frameCount = 0;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public interface ILogHandler { }

    public interface ILogger : ILogHandler
    {
        bool logEnabled { get; set; }
    }

    internal sealed class StandInLogger : ILogger
    {
        public bool logEnabled { get; set; } = true;
    }

    /// <summary>Logs to standard output and goes on, as Unity does (Assert and LogError never throw).</summary>
    public class Debug
    {
        public static ILogger unityLogger { get; } = new StandInLogger();

        internal static void Write(LogType type, string message, string stackTrace = "")
        {
            if (!unityLogger.logEnabled)
            {
                return;
            }
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type + ": ";
            Console.Out.WriteLine(prefix + message);
            Application.RaiseLog(message, stackTrace, type);
        }

        public static void Log(object message) { Write(LogType.Log, message?.ToString() ?? "Null"); }

        public static void LogWarning(object message) { Write(LogType.Warning, message?.ToString() ?? "Null"); }

        public static void LogError(object message) { Write(LogType.Error, message?.ToString() ?? "Null"); }

        /// <summary>Logs the exception with the top of its stack trace.</summary>
        public static void LogException(Exception exception)
        {
            string stack = exception.StackTrace ?? "";
            string top = string.Join(Environment.NewLine, stack.Split('\n').Take(3).Select(l => l.TrimEnd()));
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + Environment.NewLine + top, stack);
        }

        public static void Assert(bool condition) { Assert(condition, (object)null); }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                Write(LogType.Assert, "Assertion failed" + (message != null ? ": " + message : ""), Environment.StackTrace);
            }
        }

        public static void AssertFormat(bool condition, string format, params object[] args)
        {
            Assert(condition, string.Format(format, args));
        }
    }

    public class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type) { logMessageReceived?.Invoke(condition, stackTrace, type); }

        /// <summary>
        /// This is always true here, whereas in the Unity editor it is false outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }

        /// <summary>The product name in the player settings; the save folder is named after it.</summary>
        public static string productName { get { return "Game"; } }

        public static int targetFrameRate { get; set; } = -1;

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            Engine.QuitRequested = true;
        }

        /// <summary>
        /// This only logs the URL here, whereas Unity opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
    }

    public sealed class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public sealed class SystemInfo
    {
        /// <summary>
        /// These are fixed values here, whereas Unity reports the graphics device in use.
        /// </summary>
        public static string graphicsDeviceName { get { return "Stand-in (no rendering)"; } }
        public static int graphicsDeviceID { get { return 0; } }
        public static int graphicsDeviceVendorID { get { return 0; } }
    }

    public struct LayerMask
    {
        /// <summary>
        /// Only these fixed names resolve to a layer here, whereas Unity reads the layer names from
        /// the project's settings.
        /// </summary>
        private static readonly string[] s_layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Sequencer" };

        public static int NameToLayer(string layerName) { return Array.IndexOf(s_layers, layerName); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    public abstract class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;

        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }

        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.SendMessage(instance, "Awake");
            Engine.SendMessage(instance, "OnEnable");
            return instance;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; } = "";
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 1;
        public virtual int height { get; set; } = 1;
    }

    public sealed class Sprite : Object { }

    public class RenderTexture : Texture
    {
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return new RenderTexture { width = width, height = height };
        }

        public static void ReleaseTemporary(RenderTexture temp) { }

        public void DiscardContents() { }
    }

    public sealed class Shader : Object { }

    public class Material : Object
    {
        public Material() { }

        /// <summary>
        /// The shader argument is ignored here, whereas Unity builds the material from that shader.
        /// </summary>
        public Material(Shader shader) { }

        public Material(Material source)
        {
            // Only the name and color are copied here, whereas Unity's copy constructor copies all
            // of the source material's properties.
            name = source.name;
            color = source.color;
        }

        public Color color { get; set; } = Color.white;

        /// <summary>
        /// This always reports success here, whereas Unity returns false when the pass cannot be
        /// set.
        /// </summary>
        public bool SetPass(int pass) { return true; }
    }

    /// <summary>Immediate-mode drawing; nothing is drawn here.</summary>
    public sealed class GL
    {
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
    }

    public sealed class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void DrawTexture(Rect screenRect, Texture texture) { }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }

        public string oldName { get; }
    }
}
