/*
 * Finds the game objects whose AudioSource holds a given AudioClip, exposing the search both
 * through the typed helper interface and through the untyped base-class overrides.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityCommon.Util
{
    public class RuntimeResourceHelper_AudioClip_AudioSource : RuntimeResourceHelper_Basic,
        IRuntimeResourceHelper<AudioClip, AudioSource>
    {
        public IEnumerable<Object> GetSource(AudioClip searchFor, IEnumerable<AudioSource> searchIn)
        {
            // Lazy query that compares clips by reference and yields each matching source's game
            // object.
            return from x in searchIn where x.clip == searchFor select x.gameObject;
        }

        IEnumerable<AudioSource> IRuntimeResourceHelper<AudioClip, AudioSource>.GetSearches()
        {
            return GetSearches<AudioSource>();
        }

        public override IEnumerable<Object> GetSearches()
        {
            return GetSearches<AudioSource>().Cast<Object>();
        }

        public override IEnumerable<Object> GetSource(Object searchFor, IEnumerable<Object> searchIn)
        {
            // A searchFor that is not an AudioClip becomes null, which then matches sources that
            // have no clip assigned.
            return GetSource(searchFor as AudioClip, searchIn.Select(x => x as AudioSource));

        }
    }
}
