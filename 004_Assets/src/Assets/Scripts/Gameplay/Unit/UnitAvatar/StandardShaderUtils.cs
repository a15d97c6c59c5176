using UnityEngine;

namespace DalleNia
{
	public static class StandardShaderUtils
	{
		public enum BlendMode
		{
			Opaque,
			Cutout,
			Fade,
			Transparent
		}

		const int BlendZero = 0, BlendOne = 1, BlendSrcAlpha = 5, BlendOneMinusSrcAlpha = 10;

		public static void ChangeRenderMode(Material material, BlendMode blendMode)
		{
			bool blended = blendMode == BlendMode.Fade || blendMode == BlendMode.Transparent;
			material.SetFloat("_Mode", (float)blendMode);
			material.SetFloat("_SrcBlend", blendMode == BlendMode.Fade ? BlendSrcAlpha : BlendOne);
			material.SetFloat("_DstBlend", blended ? BlendOneMinusSrcAlpha : BlendZero);
			material.SetFloat("_ZWrite", blended ? 0 : 1);
			SetKeyword(material, "_ALPHATEST_ON", blendMode == BlendMode.Cutout);
			SetKeyword(material, "_ALPHABLEND_ON", blendMode == BlendMode.Fade);
			SetKeyword(material, "_ALPHAPREMULTIPLY_ON", blendMode == BlendMode.Transparent);
			material.renderQueue = blended ? 3000 : blendMode == BlendMode.Cutout ? 2450 : -1;
		}

		static void SetKeyword(Material material, string keyword, bool enabled)
		{
			if (enabled)
			{
				material.EnableKeyword(keyword);
			}
			else
			{
				material.DisableKeyword(keyword);
			}
		}
	}
}
