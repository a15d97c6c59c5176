/*
 * Names the font field on Graphic components as the target for Font values; both arrays are static
 * and shared by every instance.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Localization.Sanitizers
{
	[ExecuteInEditMode]
	[AddComponentMenu("UI/Sanitize Font")]
	public class MTFSanitizeFont : MTFSanitizeBase<Font>
	{
		public override string[] fieldNames
		{
			get
			{
				return MTFSanitizeFont.FieldNames;
			}
		}

		public override Type[] componentTypes
		{
			get
			{
				return MTFSanitizeFont.ComponentTypes;
			}
		}

		private static string[] FieldNames = new string[]
		{
			"font"
		};

		private static Type[] ComponentTypes = new Type[]
		{
			typeof(Graphic)
		};
	}
}
