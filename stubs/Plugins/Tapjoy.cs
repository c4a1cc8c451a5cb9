// Stand-in for the Tapjoy ad SDK's scene bindings (TapjoyUnity.Internal): the SDK side keeps the scenes it is told about and logs each change.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TapjoyUnity.Internal
{
    public static class ApiBindingAndroid
    {
        public static void Install() => Debug.Log("Tapjoy: API bindings installed");
    }

    public static class UnityCompat
    {
        public sealed class SceneCompat
        {
            public readonly Scene scene;
            public readonly bool valid;
            public readonly int buildIndex;
            public readonly string name, path;

            public SceneCompat(Scene scene, bool valid, int buildIndex, string name, string path)
            {
                this.scene = scene;
                this.valid = valid;
                this.buildIndex = buildIndex;
                this.name = name;
                this.path = path;
            }
        }
    }

    public static class UnityDependency
    {
        public static Func<int> sceneCount;
        public static Func<UnityCompat.SceneCompat> GetActiveScene;
        public static Func<int, UnityCompat.SceneCompat> GetSceneAt;
        public static Func<object, string> ToJson;

        private static readonly List<UnityCompat.SceneCompat> scenes = new List<UnityCompat.SceneCompat>();
        public static IReadOnlyList<UnityCompat.SceneCompat> Scenes => scenes;
        public static UnityCompat.SceneCompat ActiveScene { get; private set; }

        public static void OnActiveSceneChanged(UnityCompat.SceneCompat oldScene, UnityCompat.SceneCompat newScene)
        {
            ActiveScene = newScene;
            Debug.Log("Tapjoy: active scene '" + oldScene.name + "' -> '" + newScene.name + "'");
        }

        public static void OnSceneLoaded(UnityCompat.SceneCompat scene, int mode)
        {
            scenes.Add(scene);
            Debug.Log("Tapjoy: scene loaded '" + scene.name + "' (mode " + mode + ")");
        }

        public static void OnSceneUnloaded(UnityCompat.SceneCompat scene)
        {
            scenes.RemoveAll(s => s.name == scene.name);
            Debug.Log("Tapjoy: scene unloaded '" + scene.name + "'");
        }
    }
}
