/*
 * Looks up a texture by key and writes it into members named texture on every Graphic and Renderer
 * of the same object; Sanitize clears both or runs the lookup again.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace Localization.Localizers
{
	[ExecuteInEditMode]
	[AddComponentMenu("UI/Localize Texture")]
	public class MTFLocalizeTexture : MTFLocalizeBase
	{
		public override void Localize()
		{
			// An empty key gives null, so the targets are cleared.
			Texture value = (!string.IsNullOrEmpty(this.texture)) ? this.texture.Localize_Get<Texture>() : null;
			// Among Graphics, a RawImage's texture property is one that matches.
			MTFBehaviourBase.setMembers<Graphic>(this, value, typeof(Texture), new string[]
			{
				"texture"
			});
			MTFBehaviourBase.setMembers<Renderer>(this, value, typeof(Texture), new string[]
			{
				"texture"
			});
		}

		public override void Sanitize(bool clean)
		{
			if (clean)
			{
				MTFBehaviourBase.setMembers<Graphic>(this, null, typeof(Texture), new string[]
				{
					"texture"
				});
				MTFBehaviourBase.setMembers<Renderer>(this, null, typeof(Texture), new string[]
				{
					"texture"
				});
			}
			else
			{
				this.Localize();
			}
		}

		[OnValueChanged("OnKeyChanged", false)]
		[MTFKey(typeof(Texture))]
		public string texture;
	}
}
