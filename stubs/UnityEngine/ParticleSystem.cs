// Stand-in for UnityEngine.ParticleSystem: the modules keep their settings, and the player loop advances the
// system's clock, its emission (rate over time) and its particles' lifetimes; a system that does not loop stops
// playing when its duration is over. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemShapeType { Sphere = 0, Cone = 4, Box = 5, Mesh = 6, MeshRenderer = 13, SkinnedMeshRenderer = 14 }

    public sealed class ParticleSystemRenderer : Renderer { }

    public sealed class ParticleSystem : Component
    {
        // A setting that Unity lets vary over time; here a constant, a colour or a gradient, as the callers give it.
        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] internal float constant;
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve { constant = constant }; }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] internal Color color;
            [SerializeField] internal Gradient gradient;
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient { color = color }; }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient { gradient = gradient }; }
        }

        public struct Particle
        {
            public float remainingLifetime { get; set; }
        }

        // The modules are views onto their system: setting a property on a copy changes the system, as in Unity.
        public struct MainModule
        {
            readonly ParticleSystem s;
            internal MainModule(ParticleSystem s) { this.s = s; }
            public float duration { get { return s.duration; } set { if (s.isPlaying) throw new InvalidOperationException("Setting the duration while system is still playing is not supported."); s.duration = Mathf.Max(0.05f, value); } }
            public bool loop { get { return s.loop; } set { s.loop = value; } }
            public MinMaxCurve startLifetime { get { return s.startLifetime; } set { s.startLifetime = value; } }
            public MinMaxGradient startColor { get { return s.startColor; } set { s.startColor = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get { return s.emitting; } set { s.emitting = value; } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem s;
            internal ShapeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get { return s.shapeEnabled; } set { s.shapeEnabled = value; } }
            public ParticleSystemShapeType shapeType { get { return s.shapeType; } set { s.shapeType = value; } }
            public SkinnedMeshRenderer skinnedMeshRenderer { get { return s.skin; } set { s.skin = value; } }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal ColorOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get { return s.colorOverLifetimeEnabled; } set { s.colorOverLifetimeEnabled = value; } }
            public MinMaxGradient color { get { return s.lifetimeColor; } set { s.lifetimeColor = value; } }
        }

        [SerializeField] float duration = 5f, rate = 10f;
        [SerializeField] bool loop = true, playOnAwake = true, emitting = true, shapeEnabled = true, colorOverLifetimeEnabled;
        [SerializeField] int maxParticles = 1000;
        [SerializeField] MinMaxCurve startLifetime = 5f;
        float clock, owed;
        bool playing;
        [SerializeField] MinMaxGradient startColor = Color.white, lifetimeColor = Color.white;
        [SerializeField] ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        [SerializeField] SkinnedMeshRenderer skin;
        readonly List<Particle> particles = new List<Particle>();

        public ParticleSystem() { PlayerLoop.stepped.Add(this); }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(this); } }

        public bool isPlaying { get { return playing; } }
        public bool isStopped { get { return !playing && particles.Count == 0; } }
        public float time { get { return clock; } }
        public int particleCount { get { return particles.Count; } }

        IEnumerable<ParticleSystem> Each(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (var p in Each(withChildren))
            {
                if (!p.playing) p.clock = 0f;
                p.playing = true;
            }
        }
        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var p in Each(withChildren))
            {
                p.playing = false;
                p.owed = 0f;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p.particles.Clear();
            }
        }
        public void Clear(bool withChildren = true) { foreach (var p in Each(withChildren)) p.particles.Clear(); }
        void Emit(int count)
        {
            for (int i = 0; i < count && particles.Count < maxParticles; i++)
            {
                particles.Add(new Particle { remainingLifetime = startLifetime.constant });
            }
        }

        public int GetParticles(Particle[] buffer)
        {
            int n = Math.Min(buffer.Length, particles.Count);
            particles.CopyTo(0, buffer, 0, n);
            return n;
        }
        public void SetParticles(Particle[] buffer, int size)
        {
            particles.Clear();
            particles.AddRange(buffer.Take(Math.Min(size, buffer.Length)).Where(p => p.remainingLifetime > 0f));
        }

        // Advances the system by dt seconds.
        void Simulate(float dt)
        {
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                var p = particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f) particles.RemoveAt(i); else particles[i] = p;
            }
            if (!playing) return;
            float emitFor = dt;
            clock += dt;
            if (clock >= duration)
            {
                if (loop) clock %= duration;
                else { emitFor -= clock - duration; clock = duration; playing = false; }
            }
            if (!emitting) return;
            owed += rate * Math.Max(0f, emitFor);
            int whole = (int)owed;
            owed -= whole;
            Emit(whole);
        }

        internal override void Step()
        {
            if (gameObject.activeInHierarchy) Simulate(Time.deltaTime);
        }

        void Awake() { if (playOnAwake) Play(false); }
    }
}
