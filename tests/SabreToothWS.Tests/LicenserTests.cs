/*
 * Starts a Licenser host on a free loopback port for each test, calls it through a SOAP channel,
 * and checks the failure answers of checkout, checkin and isLicensed. xUnit builds a new instance
 * for every test, so each test gets its own host and channel. The constructor opens the host
 * before the channel is created, and Dispose closes the factory before the host.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Xunit;

namespace SabreToothWS
{
    // Calls the service over SOAP on a loopback port. The licence server can't be had here,
    // so each operation answers as it does when the licence server is unreachable.
    public class LicenserTests : IDisposable
    {
        private const string MACAddress = "00:11:22:33:44:55";

        private readonly ServiceHost host;
        private readonly ChannelFactory<ILicenser> factory;
        private readonly ILicenser client;

        public LicenserTests()
        {
            // Port 0 lets the OS choose a free port, which is read back and released before the
            // host binds it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string address = "http://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/STLicenser";
            listener.Stop();

            host = new ServiceHost(typeof(Licenser));
            // Both sides use BasicHttpBinding at the same address, so client and host agree on the
            // SOAP format.
            host.AddServiceEndpoint(typeof(ILicenser), new BasicHttpBinding(), address);
            host.Open();
            factory = new ChannelFactory<ILicenser>(new BasicHttpBinding(), address);
            client = factory.CreateChannel();
        }

        public void Dispose()
        {
            factory.Close();
            host.Close();
        }

        [Fact]
        public void CheckoutFailsWithoutLicenseServer()
        {
            LicenseResponse response = client.checkout(LicenseType.MacLicense, MACAddress);

            Assert.False(response.success);
            Assert.Equal("Could not connect to SabreTooth license server", response.message);
        }

        [Fact]
        public void CheckinFailsWithoutLicenseServer()
        {
            LicenseResponse response = client.checkin(LicenseType.MacLicense, MACAddress);

            Assert.False(response.success);
            Assert.Equal("Could not connect to SabreTooth license server", response.message);
        }

        [Fact]
        public void IsLicensedFindsNoCheckout()
        {
            LicenseResponse response = client.isLicensed(LicenseType.MacLicense, MACAddress);

            // isLicensed reports a missing checkout here rather than a connection failure.
            Assert.False(response.success);
            Assert.Equal("No check out found.", response.message);
        }
    }
}
