// Stand-in for UnityEngine.Audio: an AudioMixer keeps the values set on its parameters, its groups (found by path) and
// the snapshot it last transitioned to. Mixers come from the asset stand-ins, which build them with the internal calls.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        readonly List<KeyValuePair<string, AudioMixerGroup>> groups = new List<KeyValuePair<string, AudioMixerGroup>>();
        internal AudioMixerSnapshot activeSnapshot;

        internal AudioMixer() { }

        // Adds the group at a path such as "Master/SFX", parents first.
        internal AudioMixerGroup AddGroup(string path)
        {
            var g = new AudioMixerGroup { name = path.Substring(path.LastIndexOf('/') + 1), audioMixer = this };
            groups.Add(new KeyValuePair<string, AudioMixerGroup>(path.Trim('/'), g));
            return g;
        }
        internal AudioMixerSnapshot AddSnapshot(string snapshotName) { return new AudioMixerSnapshot { name = snapshotName, audioMixer = this }; }

        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }
        public bool ClearFloat(string name) { return values.Remove(name); }

        // The groups whose path holds subPath as whole names, with their subgroups, in the order they were added.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var key = "/" + (subPath ?? "").Trim('/') + "/";
            return groups.Where(g => ("/" + g.Key + "/").Contains(key)).Select(g => g.Value).ToArray();
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup() { }
        public AudioMixer audioMixer { get; internal set; }
    }

    public class AudioMixerSnapshot : Object
    {
        internal AudioMixerSnapshot() { }
        public AudioMixer audioMixer { get; internal set; }
        public void TransitionTo(float timeToReach) { audioMixer.activeSnapshot = this; }
    }
}
