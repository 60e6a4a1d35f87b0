/*
 * Contract Licenser uses to store and read checkout records without knowing their concrete class.
 */
namespace SabreToothWS
{
    internal interface ILicense
    {
        void Set(uint co, uint lic, string macAddr);

        void Get(out uint co, out uint lic, out string macAddr);

        uint GetCheckOut();

        uint GetLicense();

        string GetMACAddress();

        string LicenseID();
    }
}
