/*
 * A data asset listing references to the localization sources that DLCLocalization loads.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Localization
{
	[HideMonoScript]
	public class DLCLocalizationSource : ScriptableObject
	{
		public List<MTFSourceBaseRef> mtfSources;
	}
}
