/*
 * Finds the game objects whose Renderer uses a given texture as the main texture of one of its
 * materials. Typed and untyped entry points mirror the other runtime resource helpers, and results
 * are produced lazily as the caller enumerates.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityCommon.Util
{
    public class RuntimeResourceHelper_Texture_Renderer : RuntimeResourceHelper_Basic,
        IRuntimeResourceHelper<Texture, Renderer>
    {
        public IEnumerable<Object> GetSource(Texture searchFor, IEnumerable<Renderer> searchIn)
        {
            foreach (var r in searchIn)
            {
                bool foundTexture = false;
                // Any exception while inspecting a renderer is swallowed, so that renderer counts
                // as a non-match and the search goes on to the next one.
                try
                {
                    // Shared materials are checked first, and instanced materials are consulted
                    // only when there are no shared ones. Materials lacking a _MainTex property,
                    // and null slots, are skipped.
                    if (r.sharedMaterials != null && r.sharedMaterials.Length > 0)
                    {
                        foundTexture |= r.sharedMaterials.Any(x => x != null && x.HasProperty("_MainTex") && x.mainTexture == searchFor);
                    }
                    else if (r.materials != null)
                    {
                        // Reading Renderer.materials gives the renderer its own instance copies of
                        // its materials.
                        foundTexture |= r.materials.Any(x => x != null && x.HasProperty("_MainTex") && x.mainTexture == searchFor);
                    }
                }
                catch
                {
                    // failure
                }

                if (foundTexture)
                    yield return r.gameObject;
            }
        }

        IEnumerable<Renderer> IRuntimeResourceHelper<Texture, Renderer>.GetSearches()
        {
            return GetSearches<Renderer>();
        }

        public override IEnumerable<Object> GetSearches()
        {
            return GetSearches<Renderer>().Cast<Object>();
        }

        public override IEnumerable<Object> GetSource(Object searchFor, IEnumerable<Object> searchIn)
        {
            // Inputs of the wrong type become null before the typed search runs.
            return GetSource(searchFor as Texture, searchIn.Select(x => x as Renderer));

        }
    }
}
