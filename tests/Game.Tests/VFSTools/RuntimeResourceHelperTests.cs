using System.Linq;
using UnityCommon.Util;
using UnityEngine;
using Xunit;

namespace Game.Tests.VFSTools
{
    public class RuntimeResourceHelperTests
    {
        static Object[] Users(RuntimeResourceHelper_Basic helper, Object resource)
        {
            return helper.GetSource(resource, helper.GetSearches()).ToArray();
        }

        [Fact]
        public void HelpersFindWhereATextureOrAClipIsPut()
        {
            PlayerLoop.Reset();
            var texture = new Texture2D(8, 8);
            var clip = AudioClip.Create("beep", 100, 1, 44100, false);
            var mesh = new GameObject("mesh");
            mesh.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { mainTexture = texture };
            new GameObject("plain").AddComponent<MeshRenderer>();
            var sprite = new GameObject("sprite");
            sprite.AddComponent<SpriteRenderer>().sprite = Sprite.Create(texture, new Rect(0, 0, 8, 8), Vector2.zero);
            var audio = new GameObject("audio");
            audio.AddComponent<AudioSource>().clip = clip;
            new GameObject("silent").AddComponent<AudioSource>();

            Assert.Equal(new Object[] { mesh }, Users(new RuntimeResourceHelper_Texture_Renderer(), texture));
            Assert.Equal(new Object[] { sprite }, Users(new RuntimeResourceHelper_Texture_SpriteRenderer(), texture));
            Assert.Equal(new Object[] { audio }, Users(new RuntimeResourceHelper_AudioClip_AudioSource(), clip));
        }
    }
}
