// Stand-in for Crosstales' Bad Word Filter (Crosstales.BWF.Manager.BadWordManager): a small list of bad words,
// each found as a whole word in any case.
using System.Text.RegularExpressions;

namespace Crosstales.BWF.Manager
{
    public static class BadWordManager
    {
        static readonly string[] words = { "fuck", "fucker", "fucking", "shit", "cunt", "bitch", "bastard", "asshole", "dick", "cock", "pussy", "whore", "slut", "nigger", "faggot", "retard" };
        static readonly Regex pattern = new Regex(@"(?<![\p{L}\d])(" + string.Join("|", words) + @")(?![\p{L}\d])", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        public static bool Contains(string text) { return !string.IsNullOrEmpty(text) && pattern.IsMatch(text); }
    }
}
