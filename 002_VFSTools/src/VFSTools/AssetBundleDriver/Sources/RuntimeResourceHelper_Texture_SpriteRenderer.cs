/*
 * Finds the game objects whose SpriteRenderer shows a sprite whose texture is the given one. Typed
 * and untyped entry points mirror the other runtime resource helpers.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityCommon.Util
{
    public class RuntimeResourceHelper_Texture_SpriteRenderer : RuntimeResourceHelper_Basic,
        IRuntimeResourceHelper<Texture, SpriteRenderer>
    {
        public IEnumerable<Object> GetSource(Texture searchFor, IEnumerable<SpriteRenderer> searchIn)
        {
            // Renderers with no sprite are skipped before sprite.texture is read, and textures are
            // compared by reference.
            return from x in searchIn where x.sprite != null && x.sprite.texture == searchFor select x.gameObject;
        }

        IEnumerable<SpriteRenderer> IRuntimeResourceHelper<Texture, SpriteRenderer>.GetSearches()
        {
            return GetSearches<SpriteRenderer>();
        }

        public override IEnumerable<Object> GetSearches()
        {
            return GetSearches<SpriteRenderer>().Cast<Object>();
        }

        public override IEnumerable<Object> GetSource(Object searchFor, IEnumerable<Object> searchIn)
        {
            // Inputs of the wrong type become null before the typed search runs.
            return GetSource(searchFor as Texture, searchIn.Select(x => x as SpriteRenderer));

        }
    }
}
