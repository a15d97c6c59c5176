using System;
using DLC;
using UnityEngine;

namespace DalleNia
{
    [Serializable]
    public class ViewProfileAvatarData
    {
        public SpriteRef sprite;
        public SpriteRef background;
        public MaterialRef material;
        public TextureRef distortTexture;
    }
}
