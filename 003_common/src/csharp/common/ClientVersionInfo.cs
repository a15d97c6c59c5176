using System;
using System.Linq;
using System.IO;

namespace RentaLia.Server.Versioning {

    public enum Platform {
        UNKNOWN,
        IOS,
        Android,
        Amazon,
        PC
    }

    /// <summary>
    /// A range of client versions. Intuitively, the client versions are sorted by
    /// the max client version and then by the min client version.
    /// </summary>
    public class ClientVersionRange {

        /// <summary>
        /// Both bounds are inclusive, as isClientVersionInRange shows.
        /// </summary>
        private ClientVersion min;
        private ClientVersion max;

        public ClientVersionRange(ClientVersion minVersion, ClientVersion maxVersion) {
            min = minVersion;
            max = maxVersion;
        }

        public bool isClientVersionInRange(ClientVersion version) {
            // The ClientVersion operators treat a null min as below every version, so a range with
            // a null min has no lower bound.
            return (min <= version && version <= max);
        }

        /// <summary>
        /// Ranges order by max, then by min. For example, [1, 3] sorts before [0, 4] because 3 &lt;
        /// 4.
        /// </summary>
        public int CompareTo(ClientVersionRange other) {
            if (other == null) return 1;
            int maxCompare = max.CompareTo(other.max);
            if (maxCompare == 0) maxCompare = min.CompareTo(other.min);
            return maxCompare;
        }
    }

    public class ClientVersion : IComparable<ClientVersion> {
        /// <summary>
        /// The version numbers that comprise this client versions up to but not including the suffix.
        /// There are no negative numbers. Trailing zeroes are removed
        /// </summary>
        private int[] versionNumbers;

        /// <summary>
        /// The version suffix. This is always lower case. Null means no suffix was present.
        /// </summary>
        private char suffix;

        /// <summary>
        /// Client versions are presented as there version numbers in
        /// partentheses separated by periods. Trailing zeroes are removed
        /// and the suffix e.g. "a" is concatenated onto the end.
        /// </summary>
        public string CanonicalVersionString {
            get {
                // For parts {3, 1} and suffix 'a' this gives "3.1a". The '\0' suffix adds nothing,
                // so the default constructor gives "0".
                return string.Join(".", versionNumbers.Select(x => Convert.ToString(x)).ToArray()) + (suffix == '\0' ? "" : suffix.ToString());
            }
        }

        /// <summary>
        /// Represents a version of "0"
        /// </summary>
        public ClientVersion() {
            // A single zero part keeps at least one number, so the canonical string is "0" rather
            // than "".
            versionNumbers = new int[1];
            suffix = '\0';
        }

        /// <summary>
        /// Reads a cached form of client version
        /// </summary>
        public ClientVersion(BinaryReader reader) {
            // The layout must match toCached: an Int32 count, that many Int32 parts, then the
            // suffix char. Parts are taken as written, with no trimming.
            var numVersionParts = reader.ReadInt32();
            versionNumbers = new int[numVersionParts];
            for(var i = 0; i < numVersionParts; i++) {
                versionNumbers[i] = reader.ReadInt32();
            }
            suffix = reader.ReadChar();
        }

        /// <summary>
        /// Version numbers can not be negative. Any trailing zeroes are removed.
        /// However, the list of versions can be empty. A null suffix means no suffix.
        /// </summary>
        public ClientVersion(int[] versionNumbers, char suffix) {
            this.suffix = suffix;
            // The loop stops at index 0, so at least one part survives. {2, 0, 0} becomes {2} and
            // {0, 0} becomes {0}. An empty array gives -1 here and an empty part list.
            int lastNonzeroPart = versionNumbers.Length - 1;
            while (lastNonzeroPart > 0 && versionNumbers[lastNonzeroPart] == 0) {
                lastNonzeroPart--;
            }
            this.versionNumbers = new int [lastNonzeroPart + 1];
            Array.Copy(versionNumbers, this.versionNumbers, lastNonzeroPart + 1);
        }

        public ClientVersion(string versionString) {
            var versionStringCopy = versionString;
            // Last() throws on an empty string. Only one trailing letter becomes the suffix, so
            // "2ab" leaves "2a" for Convert.ToInt32, which throws.
            var possibleSuffix = versionString.Last();
            if (char.IsLetter(possibleSuffix)) {
                suffix = char.ToLowerInvariant(possibleSuffix);
                versionStringCopy = versionStringCopy.Substring(0, versionStringCopy.Length - 1);
            }
            else {
                suffix = '\0';
            }
            // Convert.ToInt32 throws FormatException for non-numeric parts and OverflowException
            // for values beyond int. For example, "3.1a" gives [3, 1].
            int[] parts = versionStringCopy.Split('.').Select(x => Convert.ToInt32(x)).ToArray();
            if (parts.Any(x => x < 0)) {
                throw new ArgumentException("Client version string can not have negative parts");
            }
            // Trimming makes "3.0.0" and "3" the same version.
            int lastNonzeroPart = parts.Length - 1;
            while (lastNonzeroPart > 0 && parts[lastNonzeroPart] == 0) {
                lastNonzeroPart--;
            }
            versionNumbers = new int[lastNonzeroPart + 1];
            Array.Copy(parts, versionNumbers, lastNonzeroPart + 1);
        }

        /// <summary>
        /// Suffixes are sorted in their sort order as strings.
        /// Suffix letters are always lowercase.
        /// Client versions are sorted by their version numbers first,
        /// and then by their suffixes. So clients are first sorted
        /// "2" < "2a" < "2b" < "3" < "3.1" < "3.1a" < "3.1b" < "3.2"
        /// </summary>
        public int CompareTo(ClientVersion other) {
            if (other == null) return 1;
            // The parts are never negative, so the difference of two parts cannot overflow int.
            var minVersionLength = Math.Min(versionNumbers.Length, other.versionNumbers.Length);
            for (var i = 0; i < minVersionLength; i++) {
                if (versionNumbers[i] != other.versionNumbers[i]) {
                    return versionNumbers[i] - other.versionNumbers[i];
                }
            }
            // Trimmed versions end in a nonzero part, so when one is a prefix of the other the
            // longer is greater: "3" < "3.1".
            if (versionNumbers.Length != other.versionNumbers.Length) {
                return versionNumbers.Length - other.versionNumbers.Length;
            }
            // '\0' sorts below every letter, so "2" < "2a" < "2b".
            return suffix.CompareTo(other.suffix);
        }

        public override bool Equals(object obj) {
            var other = obj as ClientVersion;
            // This goes through operator ==, so equality means CompareTo returns 0.
            return other != null && other == this;
        }

        public override int GetHashCode() {
            // Equal versions have the same parts and suffix, so their canonical strings and hashes
            // match.
            return CanonicalVersionString.GetHashCode();
        }

        public void toCached(BinaryWriter writer) {
            // This is read back by the BinaryReader constructor, which expects this exact order.
            writer.Write(versionNumbers.Length);
            for (var i = 0; i < versionNumbers.Length; i++) {
                writer.Write(versionNumbers[i]);
            }
            writer.Write(suffix);
        }

        // Helpful functions for comparing versions
        public static ClientVersion MIN = new ClientVersion("0");
        /// <summary>
        /// Three parts of int.MaxValue act as an upper bound for open-ended ranges.
        /// </summary>
        public static ClientVersion MAX = new ClientVersion(int.MaxValue + "." + int.MaxValue + "." + int.MaxValue);

        /// <summary>
        /// Two nulls are equal. A null never equals a non-null version.
        /// </summary>
        public static bool operator ==(ClientVersion a, ClientVersion b) {
            bool aNull = isNull(a);
            if (aNull && isNull(b)) return true;
            return (!aNull && a.CompareTo(b) == 0);
        }

        public static bool operator !=(ClientVersion a, ClientVersion b) {
            return !(a == b);
        }

        public static bool operator >(ClientVersion a, ClientVersion b) {
            // A null left side is never greater. A null right side makes CompareTo return 1.
            return (!isNull(a) && a.CompareTo(b) > 0);
        }

        public static bool operator <(ClientVersion a, ClientVersion b) {
            bool aNull = isNull(a);
            if (aNull && isNull(b)) return false;
            // A null sorts below every non-null version.
            return (aNull || a.CompareTo(b) < 0);
        }

        public static bool operator >=(ClientVersion a, ClientVersion b) {
            bool aNull = isNull(a);
            bool bNull = isNull(b);
            if (aNull && bNull) return true;
            if (aNull && !bNull) return false;
            return (a.CompareTo(b) >= 0);
        }

        public static bool operator <=(ClientVersion a, ClientVersion b) {
            bool aNull = isNull(a);
            if (aNull && isNull(b)) return true;
            return (aNull || !(a.CompareTo(b) > 0));
        }

        private static bool isNull(ClientVersion a) {
            // The cast to object avoids recursing into the overloaded ==.
            return (object) a == null;
        }
    }
}
