/*
 * Loads the localization sources listed by every DLC source asset, waiting on each reference in
 * turn, then hands the collected list to the global localization manager and resolves the optional
 * promise.
 */
using System.Collections;
using System.Collections.Generic;
using DLC;
using Localization.Sources;
using RSG;
using UnityCommon.Singleton;

namespace Localization
{
	public class DLCLocalization : SingletonBehaviour<DLCLocalization>
	{
		public IEnumerator Load(Promise promise = null)
		{
			// With no source list the promise still resolves, so a caller waiting on it can go on.
			if (this.dlcSources == null)
			{
				if (promise != null)
				{
					promise.Resolve();
				}
				yield break;
			}
			List<MTFSourceBase> sources = new List<MTFSourceBase>();
			foreach (DLCLocalizationSource dlcLocalizationSource in this.dlcSources)
			{
				foreach (MTFSourceBaseRef mtf in dlcLocalizationSource.mtfSources)
				{
					WaitForObjLoadRequest<MTFSourceBase> request = new WaitForObjLoadRequest<MTFSourceBase>(mtf);
					// References load one after another, and the list keeps source-then-reference
					// order.
					yield return request;
					sources.Add(request.Result);
				}
			}
			MTFLocalizationGlobal.Manager.Load("start", sources, false);
			if (promise != null)
			{
				promise.Resolve();
			}
			yield break;
		}

		public List<DLCLocalizationSource> dlcSources;
	}
}
