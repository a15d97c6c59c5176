/*
 * Looks up a sprite by key and writes it into members named sprite on every Graphic and Renderer
 * of the same object; Sanitize clears both or runs the lookup again.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace Localization.Localizers
{
	[ExecuteInEditMode]
	[AddComponentMenu("UI/Localize Sprite")]
	public class MTFLocalizeSprite : MTFLocalizeBase
	{
		public override void Localize()
		{
			// An empty key gives null, so both targets are cleared.
			Sprite value = (!string.IsNullOrEmpty(this.sprite)) ? this.sprite.Localize_Get<Sprite>() : null;
			MTFBehaviourBase.setMembers<Graphic>(this, value, typeof(Sprite), new string[]
			{
				"sprite"
			});
			// Renderer includes SpriteRenderer, whose sprite property takes the same value.
			MTFBehaviourBase.setMembers<Renderer>(this, value, typeof(Sprite), new string[]
			{
				"sprite"
			});
		}

		public override void Sanitize(bool clean)
		{
			if (clean)
			{
				MTFBehaviourBase.setMembers<Graphic>(this, null, typeof(Sprite), new string[]
				{
					"sprite"
				});
				MTFBehaviourBase.setMembers<Renderer>(this, null, typeof(Sprite), new string[]
				{
					"sprite"
				});
			}
			else
			{
				this.Localize();
			}
		}

		[MTFKey(typeof(Sprite))]
		[OnValueChanged("OnKeyChanged", false)]
		public string sprite;
	}
}
