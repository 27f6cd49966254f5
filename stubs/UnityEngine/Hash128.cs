// Stand-in for UnityEngine's Hash128 (a 128-bit hash written as 32 hex digits).
using System.Globalization;

namespace UnityEngine
{
    /// <summary>A 128-bit value parsed from and printed as hex.</summary>
    public struct Hash128
    {
        private ulong high;
        private ulong low;

        /// <summary>Reads up to 32 hex digits; missing digits are 0, an unreadable half is 0.</summary>
        public static Hash128 Parse(string _hashString)
        {
            string hex = (_hashString ?? "").Trim().PadRight(32, '0');
            Hash128 hash = new Hash128();
            ulong.TryParse(hex.Substring(0, 16), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out hash.high);
            ulong.TryParse(hex.Substring(16, 16), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out hash.low);
            return hash;
        }

        public override string ToString()
        {
            return high.ToString("x16") + low.ToString("x16");
        }
    }
}
