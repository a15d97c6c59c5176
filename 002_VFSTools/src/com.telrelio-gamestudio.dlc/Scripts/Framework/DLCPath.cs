/*
 * An extension that computes a 64-bit polynomial string hash, multiplying by 31 and adding each
 * character.
 */
namespace DLC
{
    public static class DLCStringExtensions {
        public static long Hash64(this string s)
        {
            long hash = 1125899906842597L;
            int len = s.Length;
            for (int i = 0; i < len; ++i)
            {
                // Overflow wraps silently in the default unchecked context. For "a" the result is
                // 1125899906842597*31 + 97 = 34902897112120604.
                hash = 31L * hash + s[i];
            }

            return hash;
        }
    }
}
