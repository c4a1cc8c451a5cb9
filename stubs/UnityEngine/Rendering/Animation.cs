// Stand-in for the Unity engine (headless, nothing animates on screen): legacy Animation with timed states that
// play for their length (1 s) and then stop; ParticleSystem that only counts what it emits.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial class AnimationState
    {
        public string name { get; internal set; }
        public float time { get; set; }
        public float speed { get; } = 1f;
        public float length { get; } = 1f;
        internal bool playing;
    }

    public sealed partial class Animation : Behaviour
    {
        static readonly HashSet<Animation> active = new HashSet<Animation>();
        readonly List<AnimationState> states = new List<AnimationState>();

        /// <summary>Headless: a state is made on first use of its name; the first one is the default clip.</summary>
        public AnimationState this[string name]
        {
            get
            {
                var s = states.FirstOrDefault(x => x.name == name);
                if (s == null) states.Add(s = new AnimationState { name = name });
                return s;
            }
        }

        public bool isPlaying => states.Any(s => s.playing);

        public bool Play()
        {
            var s = states.Count > 0 ? states[0] : this[""];
            if (s.time >= s.length) s.time = 0f;
            s.playing = true;
            active.Add(this);
            return true;
        }

        public void Stop() { foreach (var s in states) { s.playing = false; s.time = 0f; } }
        public void Rewind() { foreach (var s in states) s.time = 0f; }
        public void Sample() { }

#pragma warning disable CA2255 // the stand-in hooks the host's frame when it loads
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Hook() => Headless.Host.BeforeRender += StepAll;

        static void StepAll()
        {
            foreach (var a in active.ToArray())
            {
                if (a == null || !a.isPlaying) { active.Remove(a); continue; }
                if (!a.isActiveAndEnabled) continue;
                foreach (var s in a.states.Where(x => x.playing))
                {
                    s.time += Time.deltaTime * s.speed;
                    if (s.time >= s.length) { s.time = s.length; s.playing = false; }
                }
            }
        }
    }

    public sealed partial class ParticleSystem : Component
    {
        public partial struct ShapeModule
        {
            readonly ParticleSystem system;
            internal ShapeModule(ParticleSystem ps) { system = ps; }
            public Mesh mesh { get => system.shapeMesh; set => system.shapeMesh = value; }
        }

        [SerializeField] private Mesh shapeMesh;
        public ShapeModule shape => new ShapeModule(this);
        /// <summary>Particles emitted so far (no simulation: they never die).</summary>
        public int particleCount { get; private set; }

        public void Play() { }
        public void Emit(int count) => particleCount += count;
    }
}
