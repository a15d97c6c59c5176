/*
 * Names the text field on Graphic components as the target for string values; both arrays are
 * static and shared by every instance.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Localization.Sanitizers
{
	[ExecuteInEditMode]
	[AddComponentMenu("UI/Sanitize Text")]
	public class MTFSanitizeText : MTFSanitizeBase<string>
	{
		public override string[] fieldNames
		{
			get
			{
				return MTFSanitizeText.FieldNames;
			}
		}

		public override Type[] componentTypes
		{
			get
			{
				return MTFSanitizeText.ComponentTypes;
			}
		}

		private static string[] FieldNames = new string[]
		{
			"text"
		};

		private static Type[] ComponentTypes = new Type[]
		{
			typeof(Graphic)
		};
	}
}
