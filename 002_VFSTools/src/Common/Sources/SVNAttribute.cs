/*
 * Declares an empty marker attribute that can be repeated on properties and fields.
 */
using System;

namespace UnityCommon
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class SVNRevisionAttribute : Attribute
    {
    }
}
