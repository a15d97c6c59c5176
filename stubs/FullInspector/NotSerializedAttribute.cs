// Stand-in for Full Inspector's [NotSerialized]: marks a member that Full Inspector's serializer skips.
using System;

namespace FullInspector
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class NotSerializedAttribute : Attribute { }
}
