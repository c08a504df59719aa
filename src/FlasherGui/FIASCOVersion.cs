using System;

namespace FlasherGui {
    /// <summary>
    /// Keeps the raw string for OriginalString and a shortened form that is used for ordering,
    /// equality and ToString.
    /// </summary>
    public class FIASCOVersion : IComparable<FIASCOVersion> {
        private string originalString;
        private string version;

        public FIASCOVersion(string versionStr) {
            if (versionStr == null) {
                throw new ArgumentNullException("versionStr");
            }
            this.originalString = versionStr;
            this.version = versionStr;

            // Strip device information and stuff after the second 
            // underline char from the version string. There is 
            // no guarantee that the stuff after the device information
            // is the version string or that they are separated by 
            // more than one underline char, so this is hella fragile.
            int underscore = version.IndexOf('_');
            // Keeps the two fields after the first underscore. "A_B_C_D" gives "B_C", "A_B_C"
            // gives "B_C", "A_B" gives "B", and a string with no underscore stays unchanged.
            if (underscore >= 0) {
                version = version.Remove(0, underscore + 1);
            }
            if (underscore >= 0) {
                underscore = version.IndexOf('_');
            }
            if (underscore >= 0) {
                underscore = version.IndexOf('_', underscore + 1);
            }
            if (underscore > 0) {
                version = version.Remove(underscore, version.Length - underscore);
            }
        }

        /// <summary>
        /// Case-sensitive and culture-sensitive, unlike Equals, which ignores case. A null argument
        /// throws.
        /// </summary>
        public int CompareTo(FIASCOVersion another) {
            return version.CompareTo(another.version);
        }

        /// <summary>
        /// This does not override object.Equals or GetHashCode, so == and hashed collections use
        /// reference identity.
        /// </summary>
        public bool Equals(FIASCOVersion another) {
            return version.ToLower().Equals(another.version.ToLower());
        }

        public bool IsEmpty() {
            return version.Length == 0;
        }

        public string OriginalString {
            get { return originalString; }
        }

        public override string ToString() {
            return version;
        }


        public static bool operator <(FIASCOVersion a, FIASCOVersion b) {
            return a.CompareTo(b) < 0;
        }

        public static bool operator >(FIASCOVersion a, FIASCOVersion b) {
            return a.CompareTo(b) > 0;
        }
    }
}
