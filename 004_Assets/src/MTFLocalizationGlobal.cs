/*
 * Singleton exposing its inspector-assigned localization manager through the static Manager
 * property.
 */
using UnityCommon.Singleton;

namespace Localization
{
	public class MTFLocalizationGlobal : SingletonBehaviour<MTFLocalizationGlobal>
	{
		public static MTFLocalizationManager Manager
		{
			get
			{
				return SingletonBehaviour<MTFLocalizationGlobal>.Instance.manager;
			}
		}

		public MTFLocalizationManager manager;
	}
}
