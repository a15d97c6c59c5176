/*
 * Stateless helpers for building save paths with directory creation, looking up enums by name or
 * number, random integers, time formatting and epoch conversion, invariant-culture number parsing
 * and UTF-8 Base64 string extensions. The shared epoch value is the only static data.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace UnityCommon.Util
{
    public static class Utils
    {
        /// <summary>
        /// Joins the writable directory and file with '/'. With createDirs, the part of file before
        /// its last '/' is created under that directory first, so "saves/slot1.dat" creates
        /// "&lt;dir&gt;/saves" and a file with no '/' creates nothing. legacy swaps
        /// VFSTools.getSaveDir(false) for Application.persistentDataPath.
        /// </summary>
        public static string GetSavePath(string file, bool createDirs = true, bool legacy = false)
        {
            string writableDir = !legacy ? VFSTools.getSaveDir(false) : Application.persistentDataPath;
            if (createDirs)
            {
                int index = file.LastIndexOf('/');
                if (index != -1)
                {
                    var p = file.Substring(0, index);
                    Directory.CreateDirectory(string.Format("{0}/{1}", writableDir, p));
                }
            }

            return string.Format("{0}/{1}", writableDir, file);
        }

        /// <summary>
        /// Matches c exactly and case-sensitively against each value's ToString, returning the
        /// first hit or defaultValue when none match.
        /// </summary>
        public static T GetEnumFromString<T>(string c, T defaultValue)
        {
            var enums = Enum.GetValues(typeof(T)) as T[];

            foreach (var t in enums)
            {
                if (c == t.ToString())
                {
                    return t;
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Enum.IsDefined accepts only values that have a name in the enum, so a number without its
        /// own name, such as an unnamed flag combination, returns defaultValue.
        /// </summary>
        public static T GetEnumFromInt<T>(int value, T defaultValue)
        {
            if (Enum.IsDefined(typeof(T), value))
            {
                return (T)Enum.ToObject(typeof(T), value);
            }

            return defaultValue;
        }

        public static T GetFirstEnum<T>()
        {
            var enums = Enum.GetValues(typeof(T)) as T[];
            // Enum.GetValues is ordered by underlying value rather than by declaration order, and
            // an enum with no members throws IndexOutOfRangeException here.
            return enums[0];
        }

        public static T GetEnumFromString<T>(string c)
        {
            // Falls back to default(T), which is the value zero whether or not any member is named
            // for it.
            return GetEnumFromString(c, default(T));
        }

        public static string GetResourceDir()
        {
            // Appends a trailing '/' so relative names can be concatenated directly.
            return string.Concat(Application.streamingAssetsPath, '/');
        }

        public static int RandomInt(int min, int max)
        {
            // Random.value spans 0 to 1 inclusive and the product is rounded, so both ends are
            // reachable but each is half as likely as an inner value. For example, min 0 and max 2
            // give 0 below 0.25, 1 from 0.25 to 0.75 and 2 above.
            return min + Mathf.RoundToInt(UnityEngine.Random.value * (max - min));
        }

        public static string RandomFile(string base_, int min, int max)
        {
            // Appends a number between min and max inclusive to base_, so "hit" with 1 to 3 gives
            // "hit1", "hit2" or "hit3".
            return string.Format("{0}{1}", base_, RandomInt(min, max));
        }

        /// <summary>
        /// Whole days gain a "d" prefix and hours stay between 0 and 23, so 90061 seconds gives "1d
        /// 01:01:01" and 3661 gives "01:01:01".
        /// </summary>
        public static string FormatTimeHours(long seconds)
        {
            var ts = TimeSpan.FromSeconds(seconds);

            if (ts.Days > 0)
            {
                return string.Format("{0}d {1:00}:{2:00}:{3:00}", ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
            } 

            return string.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
        }

        public static string StripExtension(string filename)
        {
            // Cuts at the last '.' anywhere in the string, so "a/b.png" gives "a/b", and a name
            // with no dot comes back unchanged.
            var i = filename.LastIndexOf('.');
            if (i != -1)
            {
                return filename.Substring(0,i);
            }
            return filename;
        }

        public static bool IsNullOrWhiteSpace(string s) 
        {
            // Null, empty, or text that Trim reduces to nothing all count as blank.
            return string.IsNullOrEmpty(s) || s.Trim().Length == 0;
        }

        public static float ParseFloat(string s)
        {
            // The invariant culture always reads '.' as the decimal point whatever the device
            // locale, and NumberStyles.Any also allows thousands separators, currency symbols and
            // exponents. Malformed input throws FormatException.
            return float.Parse(s, NumberStyles.Any, CultureInfo.InvariantCulture);
        }
        public static double ParseDouble(string s)
        {
            return double.Parse(s, NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        public static string ToBase64(this string s)
        {
            // Encodes to UTF-8 before Base64, and ToStringFromBase64 decodes with UTF-8, so a
            // round trip returns the same text.
            return ToBase64(Encoding.UTF8.GetBytes(s));
        }

        public static string ToBase64(this byte[] b)
        {
            return System.Convert.ToBase64String(b);
        }

        public static string ToStringFromBase64(this string s)
        {
            return Encoding.UTF8.GetString(ToBytesFromBase64(s));
        }

        public static byte[] ToBytesFromBase64(this string s)
        {
            return Convert.FromBase64String(s);
        }

        public static bool IsGoodGraphics
        {
            get
            {
                // True only inside the editor, so every player build reports false.
                if (Application.isEditor)
                    return true;

                return false;
            }
        }

        private static DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Returns milliseconds, not seconds, since the Unix epoch, and Subtract ignores Kind, so a
        /// local DateTime is offset by its time zone.
        /// </summary>
        public static long TimeSinceEpoch(this DateTime dateTime)
        {
            TimeSpan result = dateTime.Subtract(epoch);
            return (long)result.TotalMilliseconds;
        }

        public static DateTime UnixToDateTime(long unix) 
        {
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Inverse of TimeSinceEpoch: unix is read as milliseconds and the result has Kind Utc.
            dateTime = dateTime.AddMilliseconds(unix);
            return dateTime;
        }
    }
}
