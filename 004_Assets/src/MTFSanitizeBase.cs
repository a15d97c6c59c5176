/*
 * Generic base whose Localize and Sanitize do nothing; subclasses only name the fields and
 * component types tied to one source type.
 */
using System;
using UnityEngine;

namespace Localization.Sanitizers
{
	[ExecuteInEditMode]
	public abstract class MTFSanitizeBase<TSourceType> : MTFBehaviourBase
	{
		public override void Localize()
		{
		}

		public override void Sanitize(bool clean)
		{
		}

		public abstract string[] fieldNames { get; }

		public abstract Type[] componentTypes { get; }
	}
}
