// Stand-in for Unity's animation classes: Animator (parameters kept; a trigger or Play enters the state of that name,
// whose normalized time then runs at speed over its length: one second, or the length of the controller's clip of
// that name), RuntimeAnimatorController, AnimationClip, and AnimationCurve with Unity's Hermite keyframe evaluation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public class AnimationClip : Object
    {
        [field: SerializeField] public float length { get; set; } = 1f;
    }

    public class RuntimeAnimatorController : Object
    {
        [field: SerializeField] public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal int full, shortName;
        internal float time, clipLength;
        public int fullPathHash { get { return full; } }
        public float normalizedTime { get { return time; } }
        public float length { get { return clipLength; } }
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == full || h == shortName; }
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

        // Layer 0 is "Base Layer"; each layer starts in a state named "Default".
        Layer At(int index)
        {
            while (layers.Count <= index)
            {
                var l = new Layer { name = layers.Count == 0 ? "Base Layer" : "Layer " + layers.Count, weight = layers.Count == 0 ? 1f : 0f };
                layers.Add(l);
                Enter(l, "Default", 0f);
            }
            return layers[index];
        }

        void Enter(Layer layer, string stateName, float normalizedTime)
        {
            string full = stateName.Contains(".") ? stateName : layer.name + "." + stateName, shortName = full.Substring(full.LastIndexOf('.') + 1);
            var clip = runtimeAnimatorController?.animationClips.FirstOrDefault(c => c != null && c.name == shortName);
            layer.state = new AnimatorStateInfo { full = StringToHash(full), shortName = StringToHash(shortName), time = normalizedTime, clipLength = clip != null ? clip.length : 1f };
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Enter(At(Math.Max(0, layer)), stateName, float.IsInfinity(normalizedTime) ? 0f : normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return At(layerIndex).state; }
        // Changes of state take no time here.
        public bool IsInTransition(int layerIndex) { return false; }
        public void SetLayerWeight(int layerIndex, float weight) { At(layerIndex).weight = weight; }

        T Get<T>(string name) { return parameters.TryGetValue(StringToHash(name), out object v) && v is T t ? t : default(T); }
        public void SetBool(string name, bool value) { parameters[StringToHash(name)] = value; }
        public bool GetBool(string name) { return Get<bool>(name); }
        public void SetFloat(string name, float value) { parameters[StringToHash(name)] = value; }
        public float GetFloat(string name) { return Get<float>(name); }
        public void SetInteger(string name, int value) { parameters[StringToHash(name)] = value; }
        public int GetInteger(string name) { return Get<int>(name); }

        // A trigger stays set until the animator's next step takes it: the base layer then enters the state of its name.
        public void SetTrigger(string name)
        {
            int id = StringToHash(name);
            names[id] = name;
            if (!triggers.Contains(id)) triggers.Add(id);
        }

        // Nothing is ever recorded, so there is no playback to stop.
        public void StopPlayback() { }

        // Advances the animator by deltaTime seconds, as the player loop does every frame (the base layer plays from the
        // animator's first step).
        public void Update(float deltaTime)
        {
            At(0);
            foreach (var id in triggers) Enter(At(0), names[id], 0f);
            triggers.Clear();
            foreach (var l in layers) l.state.time += deltaTime * speed / Mathf.Max(1e-4f, l.state.clipLength);
        }

        internal override void Step()
        {
            if (isActiveAndEnabled) Update(updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        // As in Unity, an animator that is disabled loses its state.
        void OnDisable()
        {
            layers.Clear();
            triggers.Clear();
        }
    }

    [Serializable]
    public struct Keyframe
    {
        [SerializeField] float m_Time, m_Value, m_InTangent, m_OutTangent;
        public Keyframe(float time, float value, float inTangent = 0f, float outTangent = 0f) { m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent; }
        public float time { get { return m_Time; } }
        public float value { get { return m_Value; } }
        public float inTangent { get { return m_InTangent; } }
        public float outTangent { get { return m_OutTangent; } }
    }

    // Outside its keys the curve holds the first or last value (Unity's default wrap mode).
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Curve;
        public AnimationCurve(params Keyframe[] keys) { m_Curve = (keys ?? new Keyframe[0]).OrderBy(k => k.time).ToArray(); }

        public float Evaluate(float time)
        {
            if (m_Curve.Length == 0) return 0f;
            if (time <= m_Curve[0].time) return m_Curve[0].value;
            if (time >= m_Curve[m_Curve.Length - 1].time) return m_Curve[m_Curve.Length - 1].value;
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
