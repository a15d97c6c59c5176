/*
 * Localizes a texture through a TextureRef that loads asynchronously: the target is cleared first,
 * then in play mode a coroutine resolves the key, waits for the load and writes the texture into
 * Graphic members named texture.
 */
using System.Collections;
using DLC;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace Localization.Localizers
{
	[AddComponentMenu("UI/Localize TextureRef")]
	[ExecuteInEditMode]
	public class MTFLocalizeTextureRef : MTFLocalizeBase
	{
		public override void Localize()
		{
			// Clearing first means the old texture is gone while the new one loads, and it stays
			// cleared when the key is empty.
			this.Sanitize(true);
			if (string.IsNullOrEmpty(this.texture))
			{
				return;
			}
			// Loading runs as a coroutine only in play mode; in the editor the texture stays
			// cleared.
			if (Application.isPlaying)
			{
				base.StartCoroutine(this.LocalizeAsync());
			}
		}

		protected IEnumerator LocalizeAsync()
		{
			TextureRef textureRef = this.texture.Localize_Get<TextureRef>();
			// No TextureRef for the key leaves the texture cleared.
			if (!textureRef)
			{
				yield break;
			}
			WaitForObjLoadRequest<Texture> waitFor = new WaitForObjLoadRequest<Texture>(textureRef);
			yield return waitFor;
			// Only Graphic members are set here, not Renderer ones.
			MTFBehaviourBase.setMembers<Graphic>(this, waitFor.Result, typeof(Texture), new string[]
			{
				"texture"
			});
			yield break;
		}

		public override void Sanitize(bool clean)
		{
			if (clean)
			{
				MTFBehaviourBase.setMembers<Graphic>(this, null, typeof(Texture), new string[]
				{
					"texture"
				});
			}
			else
			{
				this.Localize();
			}
		}

		[MTFKey(typeof(TextureRef))]
		[OnValueChanged("OnKeyChanged", false)]
		public string texture;
	}
}
