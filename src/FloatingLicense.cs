/*
 * Holds one checkout record behind ILicense: a checkout ID, a license handle and the agent string
 * it was taken for. Licenser stores these records per agent. The base class reports the default
 * license ID. MacLicense changes only which ID the virtual LicenseID call returns, so choosing a
 * subclass chooses the license name sent to the server.
 */
using System;

namespace SabreToothWS
{
    internal class FloatingLicense : ILicense
    {
        protected const string licenseID = "DEFAULT";
        public const string LicenseType = "License.Default";

        /// <summary>
        /// A fresh record has zero checkout and handle, which the audit treats as not checked out.
        /// </summary>
        public FloatingLicense()
        {
            checkout = 0;
            license = 0;
            addr = string.Empty;
        }

        public virtual string LicenseID()
        {
            return licenseID;
        }

        public virtual void Set(UInt32 co, UInt32 lic, string macAddr)
        {
            checkout = co;
            license = lic;
            addr = macAddr;
        }

        public virtual void Get(out UInt32 co, out UInt32 lic, out string macAddr)
        {
            co = checkout;
            lic = license;
            macAddr = addr;
        }

        public virtual UInt32 GetCheckOut()
        {
            return checkout;
        }

        public virtual UInt32 GetLicense()
        {
            return license;
        }

        public virtual string GetMACAddress()
        {
            return addr;
        }

        protected UInt32 checkout;
        protected UInt32 license;
        protected string addr;
    }

    internal class MacLicense : FloatingLicense
    {
        protected new const string licenseID = "K2-FCP-CONNECT";

        public new const string LicenseType = "License.Mac";

        /// <summary>
        /// Because LicenseID is virtual, calls through ILicense reach this override and return the
        /// hiding constant, not the base one.
        /// </summary>
        public override string LicenseID()
        {
            return licenseID;
        }
    }
}
