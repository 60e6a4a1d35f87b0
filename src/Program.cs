/*
 * Runs the Licenser service in a console, prints its endpoint addresses, and closes the host after
 * Enter.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace SabreToothWS
{
    internal class Program
    {
        static void Main(string[] args)
        {
            // No endpoints are added in code, so they come from the application configuration.
            ServiceHost host = new ServiceHost(typeof(Licenser));
            host.Open();
            foreach (ServiceEndpoint endpoint in host.Description.Endpoints)
            {
                Console.WriteLine("Licenser listening at " + endpoint.Address);
            }
            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
            host.Close();
        }
    }
}
