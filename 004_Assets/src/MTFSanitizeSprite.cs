/*
 * Names the sprite field on Graphic and SpriteRenderer components as targets for Sprite values,
 * with both arrays shared statically across instances.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Localization.Sanitizers
{
	[ExecuteInEditMode]
	[AddComponentMenu("UI/Sanitize Sprite")]
	public class MTFSanitizeSprite : MTFSanitizeBase<Sprite>
	{
		public override string[] fieldNames
		{
			get
			{
				return MTFSanitizeSprite.FieldNames;
			}
		}

		public override Type[] componentTypes
		{
			get
			{
				return MTFSanitizeSprite.ComponentTypes;
			}
		}

		private static string[] FieldNames = new string[]
		{
			"sprite"
		};

		private static Type[] ComponentTypes = new Type[]
		{
			typeof(Graphic),
			typeof(SpriteRenderer)
		};
	}
}
