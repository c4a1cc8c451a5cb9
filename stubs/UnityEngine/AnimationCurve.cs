// Stand-in for the Unity engine (headless, no renderer): AnimationCurve and Keyframe (cubic Hermite between keys,
// clamped outside them).
using System;

namespace UnityEngine
{
    [Serializable]
    public partial struct Keyframe
    {
        public float time, value, inTangent, outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    [Serializable]
    public partial class AnimationCurve
    {
        Keyframe[] k;

        public AnimationCurve(params Keyframe[] keys)
        {
            k = (Keyframe[])keys.Clone();
            Array.Sort(k, (p, q) => p.time.CompareTo(q.time));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        public float Evaluate(float time)
        {
            if (k.Length == 0) return 0f;
            // Times before the first key or after the last give that key's value. Unity does this
            // only under its default clamp wrap modes, and this curve has no way to change them.
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 0;
            while (k[i + 1].time <= time) i++;
            Keyframe a = k[i], b = k[i + 1];
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float dt = b.time - a.time, s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent
                 + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }
}
