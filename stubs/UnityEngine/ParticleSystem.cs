// Stand-in for UnityEngine.ParticleSystem: the modules keep their settings, and the player loop advances the
// system's clock, its emission (rate over time) and its particles' lifetimes; a system that does not loop stops
// playing when its duration is over. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 8, Circle = 10, SingleSidedEdge = 12, MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16, Donut = 17, Rectangle = 18, Sprite = 19, SpriteRenderer = 20 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    public sealed class ParticleSystemRenderer : Renderer { }

    public sealed class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin, constantMax, curveMultiplier;
            public AnimationCurve curve;
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; curveMultiplier = 1f; curve = null; }
            public float constant { get { return constantMax; } set { constantMin = constantMax = value; } }
            public float Evaluate(float time) { return mode == ParticleSystemCurveMode.Curve && curve != null ? curve.Evaluate(time) * curveMultiplier : constantMax; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color colorMin, colorMax;
            public Gradient gradientMin, gradientMax;
            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; colorMin = colorMax = color; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; gradientMax = gradient; }
            public Color color { get { return colorMax; } set { colorMax = value; } }
            public Gradient gradient { get { return gradientMax; } set { gradientMax = value; } }
            public Color Evaluate(float time) { return mode == ParticleSystemGradientMode.Gradient && gradientMax != null ? gradientMax.Evaluate(time) : colorMax; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public Color32 startColor { get; set; }
            public float startSize { get; set; }
        }

        // The modules are views onto their system: setting a property on a copy changes the system, as in Unity.
        public struct MainModule
        {
            readonly ParticleSystem s;
            internal MainModule(ParticleSystem s) { this.s = s; }
            public float duration { get { return s.duration; } set { if (s.isPlaying) throw new InvalidOperationException("Setting the duration while system is still playing is not supported."); s.duration = Mathf.Max(0.05f, value); } }
            public bool loop { get { return s.loop; } set { s.loop = value; } }
            public bool playOnAwake { get { return s.playOnAwake; } set { s.playOnAwake = value; } }
            public MinMaxCurve startLifetime { get { return s.startLifetime; } set { s.startLifetime = value; } }
            public MinMaxCurve startSpeed { get { return s.startSpeed; } set { s.startSpeed = value; } }
            public MinMaxCurve startSize { get { return s.startSize; } set { s.startSize = value; } }
            public MinMaxGradient startColor { get { return s.startColor; } set { s.startColor = value; } }
            public float simulationSpeed { get { return s.simulationSpeed; } set { s.simulationSpeed = value; } }
            public int maxParticles { get { return s.maxParticles; } set { s.maxParticles = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get { return s.emitting; } set { s.emitting = value; } }
            public MinMaxCurve rateOverTime { get { return s.rate; } set { s.rate = value; } }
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

        [SerializeField] float duration = 5f, simulationSpeed = 1f, clock, owed;
        [SerializeField] bool loop = true, playOnAwake = true, emitting = true, shapeEnabled = true, colorOverLifetimeEnabled, playing, paused;
        [SerializeField] int maxParticles = 1000;
        [SerializeField] MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, rate = 10f;
        [SerializeField] MinMaxGradient startColor = Color.white, lifetimeColor = Color.white;
        [SerializeField] ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        [SerializeField] SkinnedMeshRenderer skin;
        readonly List<Particle> particles = new List<Particle>();

        public ParticleSystem() { PlayerLoop.stepped.Add(this); }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(this); } }

        public bool isPlaying { get { return playing && !paused; } }
        public bool isPaused { get { return paused; } }
        public bool isStopped { get { return !playing && !paused && particles.Count == 0; } }
        public bool isEmitting { get { return isPlaying && emitting; } }
        public float time { get { return clock; } set { clock = Mathf.Clamp(value, 0f, duration); } }
        public int particleCount { get { return particles.Count; } }
        public bool IsAlive(bool withChildren = true) { return Each(withChildren).Any(p => p.playing || p.particles.Count > 0); }

        IEnumerable<ParticleSystem> Each(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (var p in Each(withChildren))
            {
                if (!p.playing) p.clock = 0f;
                p.playing = true;
                p.paused = false;
            }
        }
        public void Pause(bool withChildren = true) { foreach (var p in Each(withChildren)) if (p.playing) p.paused = true; }
        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var p in Each(withChildren))
            {
                p.playing = p.paused = false;
                p.owed = 0f;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p.particles.Clear();
            }
        }
        public void Clear(bool withChildren = true) { foreach (var p in Each(withChildren)) p.particles.Clear(); }
        public void Emit(int count)
        {
            for (int i = 0; i < count && particles.Count < maxParticles; i++)
            {
                float life = startLifetime.Evaluate(clock / duration);
                particles.Add(new Particle
                {
                    position = transform.position, velocity = transform.forward * startSpeed.Evaluate(clock / duration), remainingLifetime = life,
                    startLifetime = life, startColor = startColor.Evaluate(clock / duration), startSize = startSize.Evaluate(clock / duration),
                });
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

        // Advances the system by dt seconds of simulation.
        public void Simulate(float dt)
        {
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                var p = particles[i];
                p.remainingLifetime -= dt;
                p.position += p.velocity * dt;
                if (p.remainingLifetime <= 0f) particles.RemoveAt(i); else particles[i] = p;
            }
            if (!playing || paused) return;
            float emitFor = dt;
            clock += dt;
            if (clock >= duration)
            {
                if (loop) clock %= duration;
                else { emitFor -= clock - duration; clock = duration; playing = false; }
            }
            if (!emitting) return;
            owed += rate.Evaluate(clock / duration) * Math.Max(0f, emitFor);
            int whole = (int)owed;
            owed -= whole;
            Emit(whole);
        }

        internal override void Step()
        {
            if (gameObject.activeInHierarchy) Simulate(Time.deltaTime * simulationSpeed);
        }

        void Awake() { if (playOnAwake) Play(false); }
    }
}
