// Stand-in for Full Inspector's fiSettings: the global settings that a fiSettingsProcessor sets.
namespace FullInspector
{
    public static class fiSettings
    {
        public static bool PrettyPrintSerializedJson;
        public static bool EmitWarnings;
        public static string RootDirectory;
    }
}
