/*
 * Marks a key field or property with the type its localized value has.
 */
using System;

namespace Localization
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class MTFKeyAttribute : Attribute
	{
		public MTFKeyAttribute(Type type)
		{
			this.type = type;
		}

		public Type type { get; set; }
	}
}
