// Stand-in for the LeanTween tween library: tweens stepped every frame by Time.deltaTime from a hidden DontDestroyOnLoad runner.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class LeanTween
{
    internal static readonly List<LTDescr> Tweens = new List<LTDescr>();
    private static int lastId;
    private static LeanTweenRunner runner;

    private static LTDescr Add(GameObject target, float time, Func<float[]> from, float[] to, Action<float[]> write)
    {
        if (runner == null)
        {
            var go = new GameObject("~LeanTween");
            go.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<LeanTweenRunner>();
        }
        // Ids here count up from 1, while LeanTween's own ids pack a slot index with a reuse
        // counter, so callers can only keep and compare them.
        var d = new LTDescr(++lastId, target, time, from, to, write);
        Tweens.Add(d);
        return d;
    }

    internal static void Step(float dt)
    {
        foreach (var d in Tweens.ToArray())
            if (!d.cancelled) d.Step(dt);
    }

    private static float[] V(Vector3 v) => new[] { v.x, v.y, v.z };
    private static Vector3 V3(float[] v) => new Vector3(v[0], v[1], v[2]);
    private static float[] C(Color c) => new[] { c.r, c.g, c.b, c.a };
    private static Color C(float[] v) => new Color(v[0], v[1], v[2], v[3]);

    public static LTDescr move(GameObject go, Vector3 to, float time) =>
        Add(go, time, () => V(go.transform.position), V(to), v => go.transform.position = V3(v));

    /// <summary>
    /// Only the anchored x and y move in this stub. LeanTween itself tweens the 3D anchored
    /// position, so the z of the target is ignored here.
    /// </summary>
    public static LTDescr move(RectTransform rt, Vector3 to, float time) =>
        Add(rt.gameObject, time, () => V(rt.anchoredPosition), V(to), v => rt.anchoredPosition = new Vector2(v[0], v[1]));

    public static LTDescr moveLocal(GameObject go, Vector3 to, float time) =>
        Add(go, time, () => V(go.transform.localPosition), V(to), v => go.transform.localPosition = V3(v));

    public static LTDescr moveY(GameObject go, float to, float time) =>
        Add(go, time, () => new[] { go.transform.position.y }, new[] { to }, v =>
        {
            var p = go.transform.position;
            go.transform.position = new Vector3(p.x, v[0], p.z);
        });

    public static LTDescr rotate(GameObject go, Vector3 to, float time) =>
        Add(go, time, () => V(go.transform.eulerAngles), V(to), v => go.transform.eulerAngles = V3(v)).Angles();

    public static LTDescr rotateLocal(GameObject go, Vector3 to, float time) =>
        Add(go, time, () => V(go.transform.localEulerAngles), V(to), v => go.transform.localEulerAngles = V3(v)).Angles();

    /// <summary>Turns by degrees about an axis in the object's own frame, from its local rotation at the start.</summary>
    public static LTDescr rotateAroundLocal(GameObject go, Vector3 axis, float degrees, float time)
    {
        var start = Quaternion.identity;
        return Add(go, time, () => { start = go.transform.localRotation; return new[] { 0f }; }, new[] { degrees },
            v => go.transform.localRotation = start * Quaternion.AngleAxis(v[0], axis));
    }

    public static LTDescr scale(GameObject go, Vector3 to, float time) =>
        Add(go, time, () => V(go.transform.localScale), V(to), v => go.transform.localScale = V3(v));

    public static LTDescr scale(RectTransform rt, Vector3 to, float time) => scale(rt.gameObject, to, time);

    public static LTDescr value(GameObject go, Action<float> onUpdate, float from, float to, float time) =>
        Add(go, time, () => new[] { from }, new[] { to }, v => onUpdate(v[0]));

    public static LTDescr value(GameObject go, Action<Color> onUpdate, Color from, Color to, float time) =>
        Add(go, time, () => C(from), C(to), v => onUpdate(C(v)));

    /// <summary>Tweens the colour of the object's UI graphic, else its sprite renderer, else its renderer's material.</summary>
    public static LTDescr color(GameObject go, Color to, float time)
    {
        var graphic = go.GetComponent<Graphic>();
        var sprite = go.GetComponent<SpriteRenderer>();
        var renderer = go.GetComponent<Renderer>();
        return Add(go, time,
            () => C(graphic != null ? graphic.color : sprite != null ? sprite.color : renderer != null ? renderer.material.color : to),
            C(to), v =>
            {
                if (graphic != null) graphic.color = C(v);
                else if (sprite != null) sprite.color = C(v);
                else if (renderer != null) renderer.material.color = C(v);
            });
    }

    public static LTDescr colorText(RectTransform rt, Color to, float time)
    {
        var text = rt.GetComponent<Text>();
        return Add(rt.gameObject, time, () => C(text.color), C(to), v => text.color = C(v));
    }

    public static LTDescr delayedCall(float delay, Action callback) =>
        Add(null, delay, null, null, null).setOnComplete(callback);

    public static LTDescr delayedCall(GameObject go, float delay, Action callback) =>
        Add(go, delay, null, null, null).setOnComplete(callback);

    /// <summary>Cancelled tweens stop where they are and call nothing.</summary>
    public static void cancel(GameObject go) => Tweens.RemoveAll(d => (object) d.target == go && d.Cancel());

    public static void cancel(RectTransform rt) => cancel(rt.gameObject);

    public static void cancel(int id) => Tweens.RemoveAll(d => d.id == id && d.Cancel());
}

public class LTDescr
{
    public int id { get; }
    internal readonly GameObject target;
    internal bool cancelled;
    private readonly bool hasTarget;
    private readonly float time;
    private readonly Func<float[]> getFrom;
    private readonly Action<float[]> write;
    private float[] from, to;
    private bool angles, started, backward;
    private float delay, passed;
    private int loops; // further passes after the current one; negative repeats forever
    private bool pingPong;
    private Func<float, float> ease = t => t;
    private Action onStart, onComplete;

    internal LTDescr(int id, GameObject target, float time, Func<float[]> getFrom, float[] to, Action<float[]> write)
    {
        this.id = id;
        this.target = target;
        hasTarget = (object) target != null;
        this.time = time;
        this.getFrom = getFrom;
        this.to = to;
        this.write = write;
    }

    internal LTDescr Angles()
    {
        angles = true;
        return this;
    }

    internal bool Cancel() => cancelled = true;

    internal void Step(float dt)
    {
        // A tween whose object was destroyed is dropped without a call.
        if (hasTarget && target == null)
        {
            LeanTween.cancel(id);
            return;
        }
        if (!started)
        {
            delay -= dt;
            if (delay > 0f) return;
            dt = -delay;
            started = true;
            from = getFrom?.Invoke();
            if (angles)
                for (int i = 0; i < to.Length; i++)
                    to[i] = from[i] + ((to[i] - from[i]) % 360f + 540f) % 360f - 180f;
            onStart?.Invoke();
            if (cancelled) return;
        }
        passed += dt;
        float r = time > 0f ? Math.Min(passed / time, 1f) : 1f;
        Write(ease(backward ? 1f - r : r));
        if (r < 1f) return;
        if (loops != 0)
        {
            if (loops > 0) loops--;
            passed = time > 0f ? passed - time : 0f;
            if (pingPong) backward = !backward;
            return;
        }
        LeanTween.Tweens.Remove(this);
        cancelled = true;
        onComplete?.Invoke();
    }

    private void Write(float e)
    {
        if (write == null) return;
        var v = new float[to.Length];
        for (int i = 0; i < v.Length; i++)
            v[i] = e == 1f ? to[i] : e == 0f ? from[i] : from[i] + (to[i] - from[i]) * e;
        write(v);
    }

    private LTDescr Ease(Func<float, float> f)
    {
        ease = f;
        return this;
    }

    public LTDescr setEase(AnimationCurve curve) => Ease(curve.Evaluate);
    public LTDescr setEaseInQuad() => Ease(t => t * t);
    public LTDescr setEaseOutQuad() => Ease(t => t * (2f - t));
    public LTDescr setEaseInOutQuad() => Ease(t => t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t);
    public LTDescr setEaseInCubic() => Ease(t => t * t * t);
    public LTDescr setEaseOutCubic() => Ease(t => (t - 1f) * (t - 1f) * (t - 1f) + 1f);
    public LTDescr setEaseInOutCubic() => Ease(t => t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f);

    public LTDescr setOnComplete(Action callback)
    {
        onComplete = callback;
        return this;
    }

    public LTDescr setOnStart(Action callback)
    {
        onStart = callback;
        return this;
    }

    public LTDescr setDelay(float seconds)
    {
        delay = seconds;
        return this;
    }

    /// <summary>Plays count times from the start (-1: forever); no completion call while repeating.</summary>
    public LTDescr setRepeat(int count)
    {
        loops = count < 0 ? -1 : Math.Max(count - 1, 0);
        return this;
    }

    /// <summary>Goes to the end and back count times (-1: forever), then completes on the start value.</summary>
    public LTDescr setLoopPingPong(int count)
    {
        pingPong = true;
        loops = count > 0 ? 2 * count - 1 : -1;
        return this;
    }
}

internal sealed class LeanTweenRunner : MonoBehaviour
{
    private void Update() => LeanTween.Step(Time.deltaTime);
}
