/*
 * Extension that sets a texture's mip map bias only when the new value differs.
 */
using UnityEngine;

public static class TextureExtensions
{
    public static void setupMip(this Texture2D texture, float bias)
    {
        if (texture.mipMapBias  != bias) texture.mipMapBias = bias;
    }
}
