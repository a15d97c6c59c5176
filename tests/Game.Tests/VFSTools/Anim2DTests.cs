using UnityCommon.Anim2D;
using UnityEngine;
using Xunit;

namespace Game.Tests.VFSTools
{
    public class Anim2DTests
    {
        [Fact]
        public void AnimDataCachesItsImagesAndANodeItsShader()
        {
            PlayerLoop.Reset();
            var texture = new Texture2D(64, 32);
            var anim = ScriptableObject.CreateInstance<AnimData2D>();
            anim.Images.Add(Sprite.Create(texture, new Rect(16, 0, 32, 16), new Vector2(0.5f, 0.5f)));
            anim.Images.Add(null);
            anim.InitCache();

            float w, h, u1, v1, u2, v2, x, y;
            anim.GetImageSize(0, out w, out h);
            Assert.Equal((32f, 16f), (w, h));
            anim.GetImageSize(1, out w, out h);
            Assert.Equal((32f, 32f), (w, h));
            Assert.Equal(texture.GetInstanceID(), anim.GetImageID(0));
            Assert.Equal(Texture2D.whiteTexture.GetInstanceID(), anim.GetImageID(1));
            Assert.Equal(-0.5f, texture.mipMapBias);
            anim.GetImageUV(0, out u1, out v1, out u2, out v2);
            Assert.Equal((0.25f, 0f, 0.75f, 0.5f), (u1, v1, u2, v2));
            anim.GetImagePackOffset(0, out x, out y);
            Assert.Equal((16f, -8f), (x, y));

            var shader = Shader.Find("Anim2D/Sprite");
            var node = new AnimData2DNode { RenderTypeShader = shader };
            Assert.Equal(shader.GetInstanceID(), node.GetShaderID());
            node.RenderTypeShader = Shader.Find("Anim2D/Other");
            Assert.Equal(shader.GetInstanceID(), node.GetShaderID());
            Assert.Equal(6, AnimData2DNode.NumBezierCurves);
        }
    }
}
