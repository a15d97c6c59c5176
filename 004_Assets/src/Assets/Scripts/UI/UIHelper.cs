/*
 * Switches UI graphics to a grayscale look by swapping in one shared material created on first
 * use, either one graphic at a time or across a whole hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI
{
	public static class UIHelper
	{
		private static Material sharedGrayscaleMaterial;

		public static Material SharedGrayscaleMaterial
		{
			get
			{
				if (sharedGrayscaleMaterial == null)
				{
					sharedGrayscaleMaterial = new Material(Shader.Find("UI/Grayscale"));
				}

				return sharedGrayscaleMaterial;
			}
		}

		public static void SetGrayscale(this Graphic graphic, bool set)
		{
			// Clearing only resets graphics that currently use the shared material, so any other
			// custom material is kept.
			if (!set && graphic.material != SharedGrayscaleMaterial)
			{
				return;
			}
			
			graphic.material = set ? SharedGrayscaleMaterial : null;
		}

		public static void SetGrayscale(GameObject target, bool set)
		{
			// Passing true includes inactive children.
			var graphics = target.GetComponentsInChildren<Graphic>(true);

			foreach (var graphic in graphics)
			{
				SetGrayscale(graphic, set);
			}
		}
	}
}
