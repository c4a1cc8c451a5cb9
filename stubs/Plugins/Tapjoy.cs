// Stand-in for the Tapjoy ad SDK's scene bindings (TapjoyUnity.Internal): the SDK side logs each scene change it is told about.
using System;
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
            public readonly string name;

            public SceneCompat(Scene scene, bool valid, int buildIndex, string name, string path) => this.name = name;
        }
    }

    public static class UnityDependency
    {
        public static Func<int> sceneCount;
        public static Func<UnityCompat.SceneCompat> GetActiveScene;
        public static Func<int, UnityCompat.SceneCompat> GetSceneAt;
        public static Func<object, string> ToJson;

        public static void OnActiveSceneChanged(UnityCompat.SceneCompat oldScene, UnityCompat.SceneCompat newScene)
            => Debug.Log("Tapjoy: active scene '" + oldScene.name + "' -> '" + newScene.name + "'");

        public static void OnSceneLoaded(UnityCompat.SceneCompat scene, int mode)
            => Debug.Log("Tapjoy: scene loaded '" + scene.name + "' (mode " + mode + ")");

        public static void OnSceneUnloaded(UnityCompat.SceneCompat scene)
            => Debug.Log("Tapjoy: scene unloaded '" + scene.name + "'");
    }
}
