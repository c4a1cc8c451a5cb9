/*
 * In screens taller than 16:9, scales the orthographic size with height and width, giving 9.6 at
 * 1080×1920.
 */
using UnityEngine;

public class LoadingCamera : MonoBehaviour
{
    private void Awake()
    {
        var camera = GetComponent<Camera>();
        float aspectRatio = (float) camera.pixelHeight / camera.pixelWidth;
        if (aspectRatio > 16f / 9f)
        {
            camera.orthographicSize = 9.6f * (camera.pixelHeight / 1920f) * (1080f / camera.pixelWidth);
        }
    }
}
