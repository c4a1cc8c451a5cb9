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
        public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Out.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Out.WriteLine("Exception: " + exception);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] types;
        public RequireComponent(Type requiredComponent) { types = new[] { requiredComponent }; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [Flags]
    public enum HideFlags { HideAndDontSave = 61 }

    public enum Space { World = 0, Self = 1 }

    public enum PrimitiveType { Cylinder = 2, Cube = 3 }
}
