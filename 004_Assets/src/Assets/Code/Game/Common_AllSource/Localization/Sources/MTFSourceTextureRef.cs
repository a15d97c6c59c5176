/*
 * A creatable asset that maps localization keys to per-language TextureRef values, stored as a
 * serializable dictionary from key to a dictionary from SystemLanguage to TextureRef. Every
 * lookup, key listing, language listing and enumeration is handed to extension methods on that
 * nested dictionary, with the two nested types given as generic arguments.
 */
using System;
using System.Collections.Generic;
using DLC;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityCommon.Util;

namespace Localization.Sources
{
	[HideMonoScript]
	[CreateAssetMenu(menuName = "MTFSource/Ref/Texture")]
	public class MTFSourceTextureRef : MTFSource<TextureRef>
	{
		public override ICollection<string> Keys
		{
			get
			{
				return this.lookups.GetKeys<MTFSourceTextureRef.LookupDictionary, TextureRef>();
			}
		}

		public override IEnumerable<KeyValuePair<string, TextureRef>> GetEnumerator(SystemLanguage language)
		{
			return this.lookups.GetEnumerator<MTFSourceTextureRef.LookupDictionary, TextureRef>(language);
		}

		public override ICollection<SystemLanguage> Languages
		{
			get
			{
				return this.lookups.GetLanguages<MTFSourceTextureRef.LookupDictionary, TextureRef>();
			}
		}

		public override TextureRef get(SystemLanguage language, string id)
		{
			return this.lookups.get<MTFSourceTextureRef.LookupDictionary, TextureRef>(language, id);
		}

		public override bool tryGet(SystemLanguage language, string id, out TextureRef result)
		{
			return this.lookups.tryGet<MTFSourceTextureRef.LookupDictionary, TextureRef>(language, id, out result);
		}

		/// <summary>
		/// Keyed first by id, then by language, as the two nested types below define.
		/// </summary>
		public MTFSourceTextureRef.LocalizedDictionary lookups = new MTFSourceTextureRef.LocalizedDictionary();

		/// <summary>
		/// Named serializable subclasses stand in for the generic dictionary types so they can be
		/// stored in the asset.
		/// </summary>
		[Serializable]
		public class LookupDictionary : UDictionary<SystemLanguage, TextureRef>
		{
		}

		[Serializable]
		public class LocalizedDictionary : UDictionary<string, MTFSourceTextureRef.LookupDictionary>
		{
		}
	}
}
