// Scene-building helpers of the example (the engine's part: objects, components and fields as a scene file holds them).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Headless;
using UnityEngine.UI;

internal static class SceneKit
{
    /// <summary>An object of the scene being built, or a part of a prefab when the parent is one (never woken).</summary>
    public static GameObject Go(string name, Transform parent, params Type[] components)
    {
        if (parent != null && !parent.gameObject.scene.IsValid())
        {
            var part = Host.Prefab(name, parent);
            foreach (var type in components) part.AddComponent(type);
            return part;
        }
        var go = new GameObject(name, components);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>A UI object: anchored at its parent's centre, at (x, y), w by h.</summary>
    public static RectTransform Ui(string name, Transform parent, float x, float y, float w, float h, params Type[] components)
    {
        var types = new Type[components.Length + 1];
        types[0] = typeof(RectTransform);
        components.CopyTo(types, 1);
        var rt = (RectTransform)Go(name, parent, types).transform;
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(w, h);
        return rt;
    }

    public static Text Label(string name, Transform parent, float x, float y) =>
        Ui(name, parent, x, y, 200, 80, typeof(Text)).GetComponent<Text>();

    public static Image Picture(string name, Transform parent, float x = 0, float y = 0, float size = 120) =>
        Ui(name, parent, x, y, size, size, typeof(Image)).GetComponent<Image>();

    /// <summary>A button (with its image) whose click the scene binds to <paramref name="onClick"/>.</summary>
    public static Button Button(string name, Transform parent, float x, float y, UnityAction onClick, float size = 160)
    {
        var button = Ui(name, parent, x, y, size, size, typeof(Image), typeof(Button)).GetComponent<Button>();
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    public static T Fields<T>(T target, params object[] namesAndValues)
    {
        for (int i = 0; i < namesAndValues.Length; i += 2) Host.Set(target, (string)namesAndValues[i], namesAndValues[i + 1]);
        return target;
    }

    public static Camera Cam(string name, Transform parent, Vector3 position, Quaternion rotation, float size)
    {
        var camera = Go(name, parent, typeof(Camera)).GetComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = size;
        camera.transform.position = position;
        camera.transform.rotation = rotation;
        return camera;
    }

    /// <summary>A mesh object (MeshFilter and MeshRenderer with a plain material).</summary>
    public static GameObject Model(string name, Transform parent, Mesh mesh)
    {
        var go = Go(name, parent, typeof(MeshFilter), typeof(MeshRenderer));
        go.GetComponent<MeshFilter>().sharedMesh = mesh;
        go.GetComponent<MeshRenderer>().sharedMaterial = Mat(name);
        return go;
    }

    public static Material Mat(string name) => new Material(Shader.Find("Standard")) { name = name };

    public static Sprite Blank(string name) => new Sprite { name = name };

    public static AnimationCurve Ease() => AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    /// <summary>Out and back: 0, 1, -1, 0 (the lock wiggle).</summary>
    public static AnimationCurve Shake() =>
        new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.25f, 1f), new Keyframe(0.75f, -1f), new Keyframe(1f, 0f));

    public static GameObject Inactive(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    /// <summary>The translation arrow prefab: the handle's collider (a plate on the face the arrow lies on, Handles layer)
    /// and two animated arrows of two renderers each.</summary>
    public static GameObject ArrowPrefab(Mesh cube)
    {
        var arrow = Host.Prefab("TranslationArrow");
        arrow.layer = LayerMask.NameToLayer("Handles");
        var plate = arrow.AddComponent<BoxCollider>();
        plate.center = new Vector3(0f, 0f, 0.52f);
        plate.size = new Vector3(1.2f, 1.2f, 0.02f);
        var anims = new Animation[2];
        for (int i = 0; i < 2; i++)
        {
            var a = Go(i == 0 ? "ArrowA" : "ArrowB", arrow.transform, typeof(Animation));
            a.transform.localPosition = new Vector3(i == 0 ? 0.25f : -0.25f, 0f, 0.52f);
            Model("Head", a.transform, cube).transform.localScale = new Vector3(0.3f, 0.3f, 0.02f);
            Model("Shaft", a.transform, cube).transform.localScale = new Vector3(0.3f, 0.1f, 0.02f);
            anims[i] = a.GetComponent<Animation>();
        }
        Fields(arrow.AddComponent<TranslationArrow>(), "animA", anims[0], "animB", anims[1]);
        return arrow;
    }

    /// <summary>A cube prefab: mesh and renderer only (whoever needs a collider adds one).</summary>
    public static GameObject CubePrefab(string name, Mesh cube, bool collider)
    {
        var prefab = Host.Prefab(name);
        prefab.AddComponent<MeshFilter>().sharedMesh = cube;
        prefab.AddComponent<MeshRenderer>().sharedMaterial = Mat(name);
        if (collider) prefab.AddComponent<BoxCollider>();
        return prefab;
    }

    /// <summary>The gradient backdrop, a child of the camera 999 units ahead, with its flat and block backgrounds.</summary>
    public static Background Backdrop(Transform camera, Mesh cube)
    {
        var go = Go("Background", camera);
        go.transform.localPosition = new Vector3(0f, 0f, 999f);
        var flat = Model("FlatBackground", go.transform, cube);
        var blocks = Model("BlocksBackground", go.transform, cube);
        return Fields(go.AddComponent<Background>(), "flatBackground", flat, "blocksBackground", blocks,
            "animatedBackgroundMaterial", Mat("AnimatedBackground"), "staticBackgroundMaterial", Mat("StaticBackground"));
    }
}
