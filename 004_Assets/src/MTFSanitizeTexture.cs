/*
 * Names the texture field on Graphic components as the target for Texture values, with both arrays
 * static and shared by every instance.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Localization.Sanitizers
{
	[ExecuteInEditMode]
	[AddComponentMenu("UI/Sanitize Texture")]
	public class MTFSanitizeTexture : MTFSanitizeBase<Texture>
	{
		public override string[] fieldNames
		{
			get
			{
				return MTFSanitizeTexture.FieldNames;
			}
		}

		public override Type[] componentTypes
		{
			get
			{
				return MTFSanitizeTexture.ComponentTypes;
			}
		}

		private static string[] FieldNames = new string[]
		{
			"texture"
		};

		private static Type[] ComponentTypes = new Type[]
		{
			typeof(Graphic)
		};
	}
}
