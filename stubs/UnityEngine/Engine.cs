// Stand-in for the Unity engine (headless, no renderer): Time, Application, Screen, Debug, the attributes and enums the scripts use.
using System;
using System.IO;
using UnityEngine.Headless;

namespace UnityEngine
{
    public static partial class Time
    {
        public static float deltaTime => Host.FrameTime;
        public static float unscaledDeltaTime => Host.FrameTime;
        public static float time => (float)Host.now;
        public static float timeSinceLevelLoad => (float)(Host.now - Host.levelLoadTime);
        public static int frameCount => Host.frame;
    }

    public static partial class Application
    {
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() => Host.QuitRequested = true;

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "headless-puzzle");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    public static partial class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
    }

    public static partial class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.Out.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Console.Out.WriteLine("Exception: " + exception);
        public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) LogError(message); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute
    {
        public readonly float height;
        public SpaceAttribute() : this(8f) { }
        public SpaceAttribute(float height) { this.height = height; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] types;
        public RequireComponent(Type requiredComponent) { types = new[] { requiredComponent }; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { types = new[] { requiredComponent, requiredComponent2 }; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { types = new[] { requiredComponent, requiredComponent2, requiredComponent3 }; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [Flags]
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public enum Space { World = 0, Self = 1 }

    public enum PrimitiveType { Cylinder = 2, Cube = 3 }
}
