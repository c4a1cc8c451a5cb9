/*
 * Fits the splash to wide screens, then waits for the loader scene and for data and plugins to
 * initialize. After a fixed 3-second pause it loads the gameplay scene additively, opens the last
 * played level, and fades itself out.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingSplash : MonoBehaviour
{
    public static LoadingSplash Instance
    {
        get
        {
            // The instance is searched for lazily and cached, so the static loader works before
            // Awake assigns anything.
            if (_instance == null) _instance = FindObjectOfType<LoadingSplash>();

            return _instance;
        }
    }
    
    [SerializeField] private Camera loadingCamera;
    [SerializeField] private GameObject loadingIcon;

    private static LoadingSplash _instance;

    private void Awake()
    {
        float aspectRatio = (float) loadingCamera.pixelHeight / loadingCamera.pixelWidth;
        // On screens wider than 9:16 it scales up, e.g. 1536×2048 has ratio 1.333 and gets scale
        // 1.333.
        if (aspectRatio < 16f / 9f) transform.localScale *= (16f / 9f) / aspectRatio;
    }

    private void Start() { LoadGameplayScene(); }
    public static void LoadGameplayScene()
    {
        Instance.StartCoroutine(Instance.LoadGameplaySceneCoroutine());
    }

    private IEnumerator LoadGameplaySceneCoroutine()
    {
        while (SceneManager.GetActiveScene().name != "Loader")
        {
            yield return null;
        }

        while (!Core.Data.IsInitialized)
        {
            yield return null;
        }
        
        while (!Core.Plugins.IsInitialized)
        {
            yield return null;
        }

        yield return new WaitForSeconds(3f);
        AsyncOperation loading = SceneManager.LoadSceneAsync("test0", LoadSceneMode.Additive);
        while (!loading.isDone)
        {
            yield return null;
        }
        
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("test0"));
        // Falls back to level 0 when no last played level has been stored.
        LevelManager.LoadLevel(DataManager.TryGetInt(DataManager.DataKey.LastPlayedLevel, out int levelToLoad) ? levelToLoad : 0, false, false);
        loadingIcon.SetActive(false);
        // After the one-second fade to transparent, the splash object is deactivated.
        LeanTween.color(gameObject, new Color(1f, 1f, 1f, 0f), 1f).setOnComplete(() => gameObject.SetActive(false));
    }
}
