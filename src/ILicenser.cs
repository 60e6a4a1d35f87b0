using System.ServiceModel;

namespace SabreToothWS
{
    /// <summary>
    /// Changing this namespace changes the contract that clients bind against. Keep it equal to the
    /// ServiceBehavior namespace on Licenser. licenseType travels as the LicenseType data contract
    /// enum. Licenser tracks checkouts by MACAddress alone. Failures come back through
    /// LicenseResponse.success, not as faults.
    /// </summary>
    [ServiceContract(Namespace = "http://licensing.example/STLicenser")]
    interface ILicenser
    {
        /** checkout
         * Checkout a license from the license server.
         * <p />
         * The license type must be one of the following:
         * <ul>
         *  <li><tt>License.Mac</tt></li>
         * </ul>
         * <p />
         * The ID is a string that identifies your license to the server.
         * This could vary by the application. Right now, we're just using
         * MAC addresses, but we could use strings.
         * @param licenseType The desired license type.
         * @param MACAddress A unique name that can be used to identify this session.
         * @return A LicenseResponse indicating success or failure.
         */
        [OperationContract]
        LicenseResponse checkout(LicenseType licenseType, string MACAddress);

        /** checkin
         * Checkin a license to the license server.
         * <p />
         * The license type must be one of the following:
         * <ul>
         *  <li><tt>License.Mac</tt></li>
         * </ul>
         * <p />
         * @param licenseType The license type to return.
         * @return A LicenseResponse indicating success or failure.
         */
        [OperationContract]
        LicenseResponse checkin(LicenseType licenseType, string MACAddress);

        /** isLicensed
         * Check whether a license is checked out from the license server.
         * <p />
         * The license type must be one of the following:
         * <ul>
         *  <li><tt>License.Mac</tt></li>
         * </ul>
         * <p />
         * @param licenseType The license type to check.
         * @return A LicenseResponse indicating whether or not such a license is currently checked out.
         */
        [OperationContract]
        LicenseResponse isLicensed(LicenseType licenseType, string MACAddress);
    }
}
