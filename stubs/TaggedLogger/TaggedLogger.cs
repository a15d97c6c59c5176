// Stand-in for the Tagged Logger plug-in: the [Labels] class attribute, its Settings asset, Output.GetSettings (where
// the plug-in reads its settings) and the TaggedLogger.Logger.Debug logger class.
using System;

namespace TaggedLogger
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class LabelsAttribute : Attribute
    {
        public readonly string[] labels;
        public LabelsAttribute(params string[] labels) { this.labels = labels; }
    }

    public class Settings : UnityEngine.ScriptableObject { }

    public static class Output
    {
        public static Func<Settings> GetSettings;
    }
}

namespace TaggedLogger.Logger
{
    public static class Debug { }
}
