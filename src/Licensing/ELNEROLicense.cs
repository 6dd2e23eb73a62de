/*
 * Subclasses System.ComponentModel.License to hold a key string and a license type, both set only
 * by the constructor and exposed read-only. Dispose clears just the key.
 */
using System.ComponentModel;

namespace BrariRen.Licensing {
    public enum ELNEROLicenseType {
        Trial,
        Hloc,
        Full
    }

    /// <summary>
    /// Represents a license.
    /// </summary>
    public class ELNEROLicense: License {
        private string key;
        private ELNEROLicenseType licenseType;

        public ELNEROLicense(string key, ELNEROLicenseType type) {
            this.key = key;
            this.licenseType = type;
        }

        /// <summary>
        /// Gets the license key.
        /// </summary>
        public override string LicenseKey { get { return key; } }


        public ELNEROLicenseType LicenseType { get { return licenseType; } }

        /// <summary>
        /// After Dispose, LicenseKey returns null while LicenseType keeps its value.
        /// </summary>
        public override void Dispose() { key = null; }
    }
}
