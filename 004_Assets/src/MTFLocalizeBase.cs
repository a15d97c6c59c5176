/*
 * Common abstract base for the localizer components, adding nothing to MTFBehaviourBase.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Localization.Localizers
{
	[ExecuteInEditMode]
	public abstract class MTFLocalizeBase : MTFBehaviourBase
	{
	}
}
