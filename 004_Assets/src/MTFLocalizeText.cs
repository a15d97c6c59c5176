/*
 * Writes the localized string for its key into text members of each Graphic on the object, such as
 * a UI Text; Sanitize empties them or runs the lookup again.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace Localization.Localizers
{
	[ExecuteInEditMode]
	[AddComponentMenu("UI/Localize Text")]
	public class MTFLocalizeText : MTFLocalizeBase
	{
		public override void Localize()
		{
			// An empty key writes an empty string, not null.
			string value = (!string.IsNullOrEmpty(this.text)) ? this.text.Localize_Get() : string.Empty;
			MTFBehaviourBase.setMembers<Graphic>(this, value, typeof(string), new string[]
			{
				"text"
			});
		}

		public override void Sanitize(bool clean)
		{
			if (clean)
			{
				MTFBehaviourBase.setMembers<Graphic>(this, string.Empty, typeof(string), new string[]
				{
					"text"
				});
			}
			else
			{
				this.Localize();
			}
		}

		[MTFKey(typeof(string))]
		[OnValueChanged("OnKeyChanged", false)]
		public string text;
	}
}
