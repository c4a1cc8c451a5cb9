/*
 * Connects the plugin's UnityDependency hooks to Unity on the first Awake of any TapjoyUnityInit
 * component. It installs the Android API bindings, forwards scene change, load and unload events,
 * and supplies scene count and scene lookup functions. It also routes JSON serialization to
 * JsonUtility. Every scene handed to UnityDependency first passes through Wrap.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using SceneUnity = UnityEngine.SceneManagement.Scene;

namespace TapjoyUnity.Internal
{
    public sealed class TapjoyUnityInit : MonoBehaviour
    {
        /// <summary>
        /// Static, so it is shared by all instances; later Awake calls return early, and the scene
        /// handlers are never subscribed twice.
        /// </summary>
        static bool initialized = false;

        void Awake()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;

            // Make sure the default bindings are installed
            ApiBindingAndroid.Install();

            // Bind the scene snapshotting
            SceneManager.activeSceneChanged += (SceneUnity oldScene, SceneUnity newScene) =>
            {
                UnityDependency.OnActiveSceneChanged(Wrap(oldScene), Wrap(newScene));
            };
            SceneManager.sceneLoaded += (SceneUnity scene, LoadSceneMode mode) =>
            {
                UnityDependency.OnSceneLoaded(Wrap(scene), (int)mode);
            };
            SceneManager.sceneUnloaded += (SceneUnity scene) =>
            {
                UnityDependency.OnSceneUnloaded(Wrap(scene));
            };
            UnityDependency.sceneCount = () => SceneManager.sceneCount;
            UnityDependency.GetActiveScene = () => Wrap(SceneManager.GetActiveScene());
            UnityDependency.GetSceneAt = (index) => Wrap(SceneManager.GetSceneAt(index));

            // Bind ToJson to the Unity serializer
            UnityDependency.ToJson = JsonUtility.ToJson;
        }

        /// <summary>
        /// Captures validity, build index, name and path at call time, alongside the scene handle
        /// itself.
        /// </summary>
        static Internal.UnityCompat.SceneCompat Wrap(SceneUnity scene)
        {
            return new Internal.UnityCompat.SceneCompat(scene, scene.IsValid(), scene.buildIndex,
                                                        scene.name, scene.path);
        }
    }
}
