/*
 * Attribute with no members, placeable on fields and properties.
 */
using System;

namespace Localization
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class MTFFilterAttribute : Attribute
	{
	}
}
