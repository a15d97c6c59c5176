/*
 * Serializable reference to a StaticData asset, built on the ObjectRef base.
 */
using DLC;
using System;
using UnityEngine;

namespace DalleNia {
	[Serializable]
	public class StaticDataRef : ObjectRef<StaticData> {
	}
}
