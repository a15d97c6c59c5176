// Stand-in for Unity's animation classes: Animator (parameters kept; a trigger or Play enters the state of that name,
// whose normalized time then runs at speed over its length, one second unless a clip of the controller says more),
// RuntimeAnimatorController, AnimationClip, and AnimationCurve with Unity's Hermite keyframe evaluation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    public class AnimationClip : Object
    {
        public AnimationClip() { name = ""; }
        [field: SerializeField] public float length { get; set; } = 1f;
        [field: SerializeField] public float frameRate { get; set; } = 60f;
        [field: SerializeField] public WrapMode wrapMode { get; set; }
        [field: SerializeField] public bool legacy { get; set; }
        public bool isLooping { get { return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong; } }
    }

    public class RuntimeAnimatorController : Object
    {
        [field: SerializeField] public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal int full, shortName, tag;
        internal float time, clipLength, stateSpeed;
        public int fullPathHash { get { return full; } }
        public int shortNameHash { get { return shortName; } }
        [Obsolete("Use AnimatorStateInfo.fullPathHash instead.")] public int nameHash { get { return full; } }
        public int tagHash { get { return tag; } }
        public float normalizedTime { get { return time; } }
        public float length { get { return clipLength; } }
        public float speed { get { return stateSpeed; } }
        public float speedMultiplier { get { return 1f; } }
        public bool loop { get { return false; } }
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == full || h == shortName; }
        public bool IsTag(string tag) { return Animator.StringToHash(tag) == this.tag; }
    }

    public class Animator : Behaviour
    {
        class Layer
        {
            public string name;
            public float weight;
            public AnimatorStateInfo state;
        }

        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        readonly List<int> triggers = new List<int>();
        readonly List<Layer> layers = new List<Layer>();
        readonly Dictionary<int, string> names = new Dictionary<int, string>();

        public Animator() { PlayerLoop.stepped.Add(this); }

        [field: SerializeField] public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        [field: SerializeField] public float speed { get; set; } = 1f;
        [field: SerializeField] public AnimatorUpdateMode updateMode { get; set; }
        [field: SerializeField] public AnimatorCullingMode cullingMode { get; set; }
        [field: SerializeField] public bool applyRootMotion { get; set; }
        [field: SerializeField] public bool keepAnimatorControllerStateOnDisable { get; set; }
        public int layerCount { get { return layers.Count; } }
        public bool hasBoundPlayables { get { return runtimeAnimatorController != null; } }

        // Unity hashes names with CRC-32.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return (int)~crc;
        }

        Layer At(int index)
        {
            while (layers.Count <= index)
            {
                var l = new Layer { name = layers.Count == 0 ? "Base Layer" : "Layer " + layers.Count, weight = layers.Count == 0 ? 1f : 0f };
                layers.Add(l);
                Enter(l, StringToHash(l.name + ".Default"), StringToHash("Default"), 0f);
            }
            return layers[index];
        }

        void Enter(Layer layer, int full, int shortName, float normalizedTime)
        {
            var clip = runtimeAnimatorController?.animationClips.FirstOrDefault(c => c != null && (StringToHash(c.name) == shortName || StringToHash(c.name) == full));
            layer.state = new AnimatorStateInfo { full = full, shortName = shortName, time = normalizedTime, clipLength = clip != null ? clip.length : 1f, stateSpeed = 1f };
        }

        void EnterNamed(Layer layer, string stateName, float normalizedTime)
        {
            string full = stateName.Contains(".") ? stateName : layer.name + "." + stateName;
            Enter(layer, StringToHash(full), StringToHash(full.Substring(full.LastIndexOf('.') + 1)), normalizedTime);
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            EnterNamed(At(Math.Max(0, layer)), stateName, float.IsInfinity(normalizedTime) ? 0f : normalizedTime);
        }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Enter(At(Math.Max(0, layer)), stateNameHash, stateNameHash, float.IsInfinity(normalizedTime) ? 0f : normalizedTime);
        }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
        {
            Play(stateName, layer, normalizedTimeOffset);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return At(layerIndex).state; }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return default(AnimatorStateInfo); }
        public bool IsInTransition(int layerIndex) { return false; }
        public float GetLayerWeight(int layerIndex) { return At(layerIndex).weight; }
        public void SetLayerWeight(int layerIndex, float weight) { At(layerIndex).weight = weight; }
        public string GetLayerName(int layerIndex) { return At(layerIndex).name; }

        T Get<T>(int id) { return parameters.TryGetValue(id, out object v) && v is T t ? t : default(T); }
        public void SetBool(string name, bool value) { parameters[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { parameters[id] = value; }
        public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
        public bool GetBool(int id) { return Get<bool>(id); }
        public void SetFloat(string name, float value) { parameters[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { parameters[id] = value; }
        public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
        public float GetFloat(int id) { return Get<float>(id); }
        public void SetInteger(string name, int value) { parameters[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { parameters[id] = value; }
        public int GetInteger(string name) { return Get<int>(StringToHash(name)); }
        public int GetInteger(int id) { return Get<int>(id); }

        // A trigger stays set until the animator's next step takes it: the base layer then enters the state of its name.
        public void SetTrigger(string name) { names[StringToHash(name)] = name; SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { if (!triggers.Contains(id)) triggers.Add(id); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { triggers.Remove(id); }

        // Nothing is ever recorded, so there is no playback to stop.
        public void StopPlayback() { }

        public void Rebind()
        {
            layers.Clear();
            triggers.Clear();
        }

        // Advances the animator by deltaTime seconds, as the player loop does every frame.
        public void Update(float deltaTime)
        {
            foreach (var id in triggers.ToList())
            {
                if (names.TryGetValue(id, out string n)) EnterNamed(At(0), n, 0f); else Enter(At(0), id, id, 0f);
            }
            triggers.Clear();
            foreach (var l in layers)
            {
                l.state.time += deltaTime * speed * l.state.stateSpeed / Mathf.Max(1e-4f, l.state.clipLength);
            }
        }

        internal override void Step()
        {
            if (isActiveAndEnabled) Update(updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        void OnDisable() { if (!keepAnimatorControllerStateOnDisable) Rebind(); }
    }

    [Serializable]
    public struct Keyframe
    {
        [SerializeField] float m_Time, m_Value, m_InTangent, m_OutTangent;
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent; }
        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
        public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
        public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Curve;
        public AnimationCurve() : this(new Keyframe[0]) { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        [field: SerializeField] public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
        [field: SerializeField] public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;
        public Keyframe[] keys { get { return (Keyframe[])m_Curve.Clone(); } set { m_Curve = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToArray(); } }
        public int length { get { return m_Curve.Length; } }
        public Keyframe this[int index] { get { return m_Curve[index]; } }
        public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
        public int AddKey(Keyframe key)
        {
            if (m_Curve.Any(k => k.time == key.time)) return -1;
            keys = m_Curve.Concat(new[] { key }).ToArray();
            return Array.FindIndex(m_Curve, k => k.time == key.time);
        }
        public void RemoveKey(int index) { keys = m_Curve.Where((k, i) => i != index).ToArray(); }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) { return Linear(timeStart, value, timeEnd, value); }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float t = timeStart == timeEnd ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, t), new Keyframe(timeEnd, valueEnd, t, 0f));
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        public float Evaluate(float time)
        {
            if (m_Curve.Length == 0) return 0f;
            if (m_Curve.Length == 1) return m_Curve[0].value;
            float start = m_Curve[0].time, end = m_Curve[m_Curve.Length - 1].time, span = end - start;
            var wrap = time < start ? preWrapMode : postWrapMode;
            if (span > 0f && (time < start || time > end))
            {
                if (wrap == WrapMode.Loop) time = start + Mathf.Repeat(time - start, span);
                else if (wrap == WrapMode.PingPong) time = start + Mathf.PingPong(time - start, span);
            }
            if (time <= start) return m_Curve[0].value;
            if (time >= end) return m_Curve[m_Curve.Length - 1].value;
            int i = 1;
            while (m_Curve[i].time < time) i++;
            Keyframe a = m_Curve[i - 1], b = m_Curve[i];
            float dt = b.time - a.time;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * dt;
        }
    }
}
