/*
 * Puts the font found for its key into the font member of each Graphic on the same object;
 * Sanitize either clears that member or runs the lookup again.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace Localization.Localizers
{
	[AddComponentMenu("UI/Localize Font")]
	[ExecuteInEditMode]
	public class MTFLocalizeFont : MTFLocalizeBase
	{
		public override void Localize()
		{
			// An empty key gives null, which clears the font.
			Font value = (!string.IsNullOrEmpty(this.font)) ? this.font.Localize_Get<Font>() : null;
			MTFBehaviourBase.setMembers<Graphic>(this, value, typeof(Font), new string[]
			{
				"font"
			});
		}

		public override void Sanitize(bool clean)
		{
			if (clean)
			{
				MTFBehaviourBase.setMembers<Graphic>(this, null, typeof(Font), new string[]
				{
					"font"
				});
			}
			else
			{
				this.Localize();
			}
		}

		[OnValueChanged("OnKeyChanged", false)]
		[MTFKey(typeof(Font))]
		public string font;
	}
}
