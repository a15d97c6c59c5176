using System;
using UnityEngine;

namespace DLC
{
    [Serializable]
    public class SpriteRef : ObjectRef<Sprite>
    {
    }
}
