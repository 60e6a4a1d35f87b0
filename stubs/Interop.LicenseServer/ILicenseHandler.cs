// Stand-in for Interop.LicenseServer, the COM interop assembly of the SabreTooth licence
// server (ProgID LicenseServer.LicenseHandler), which can't be had here. It holds only the
// interface that Licenser calls; nothing implements it. Licenser reaches the licence server
// only through COM; where that fails, it answers as when the licence server is unreachable.
// Where the licence server is installed, its real interop assembly takes this one's place.
namespace Interop.LicenseServer
{
    public interface ILicenseHandler
    {
        void LcAuditLicenses();

        uint LcFindLicense(string licenseID, uint checkoutID);

        uint LcCheckoutLicense(string licenseID, int count, string host, string user, string agent, int processID);

        void LcCheckinLicense(uint checkoutID);

        uint LcFindCheckout(uint license, uint previousCheckout);

        string LcGetCheckoutAgent(uint checkoutID);

        int LcGetCheckoutProcessId(uint checkoutID);
    }
}
