/*
 * Serializable non-generic reference to a localization source, as held in DLCLocalizationSource
 * lists.
 */
using System;
using DLC;
using Localization.Sources;

namespace Localization
{
	[Serializable]
	public class MTFSourceBaseRef : ObjectRef<MTFSourceBase>
	{
	}
}
