/*
 * A settings asset loaded on demand from Resources under its class name, with helpers for the
 * screen rect and the safe area.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace DalleNia.UI
{
	[HideMonoScript]
	public class UISettings : ScriptableObject
	{
		private static UISettings instance;
		public static UISettings Instance
		{
			get
			{
				// Compares raw references, bypassing the overloaded == of UnityEngine.Object; a
				// failed load leaves null, which is retried on the next access.
				if (object.ReferenceEquals(instance, null))
				{
					instance = Resources.Load<UISettings>(typeof(UISettings).Name);
				}

				return instance;
			}
		}

		public static Rect SafeArea
		{
			get
			{
				var safeArea = Screen.safeArea;

				// If the reported safe area is larger than the screen in either dimension, the
				// full screen rect is used instead.
				if (safeArea.width > Screen.width || Screen.safeArea.height > Screen.height)
				{
					return ScreenRect;
				}

				return Screen.safeArea;
			}
		}

		public static Rect ScreenRect
		{
			get
			{
				return new Rect(0, 0, Screen.width, Screen.height);
			}
		}
	}
}
