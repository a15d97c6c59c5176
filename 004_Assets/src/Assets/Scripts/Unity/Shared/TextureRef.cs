using System;
using DLC;
using UnityEngine;

[Serializable] public class TextureRef : ObjectRef<Texture> {}
