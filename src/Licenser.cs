/*
 * Implements the WCF licensing service on top of a COM license handler created from a ProgID. All
 * service instances share two statics: the handler, and a table that maps agent strings (MAC
 * addresses) to ILicense checkout records. Each checkout and checkin first audits the server for
 * the requested type. The audit adopts checkouts the server lists, re-checks-out records whose
 * server checkout vanished, and drops those it cannot renew. The call then acts on the table and
 * the server. isLicensed asks the server whether the recorded license still has a checkout and
 * removes the entry when it has none.
 */
using System;
using System.Collections;
using System.ServiceModel;
using System.Diagnostics;
using Interop.LicenseServer;

namespace SabreToothWS
{
    [ServiceBehavior(Namespace = "http://licensing.example/STLicenser")]
    public class Licenser : ILicenser
    {
        /// <summary>
        /// Keyed by agent string only, so each agent has at most one record regardless of license
        /// type.
        /// </summary>
        private static Hashtable m_checkoutTable;
        private static ILicenseHandler m_licenseHandler;

        /// <summary>
        /// Runs once before first use. If the ProgID lookup or creation throws, the handler stays
        /// null and checkout and checkin report a connection failure. An exception thrown by the
        /// initial audits is also swallowed, leaving the handler set.
        /// </summary>
        static Licenser()
        {
            m_checkoutTable = new Hashtable();
            try
            {
                System.Type licenseHandlerType = System.Type.GetTypeFromProgID("LicenseServer.LicenseHandler", null, true);
                m_licenseHandler = (ILicenseHandler)Activator.CreateInstance(licenseHandlerType);

                // Auditing every enum value loads checkouts already held on the server into the
                // table at startup.
                foreach (LicenseType l in Enum.GetValues(typeof(LicenseType)))
                {
                    AuditLicenses(l);
                }
            }
            catch (Exception)
            {
            }
        }

        #region ILicenser Members

        LicenseResponse ILicenser.checkout(LicenseType licenseType, string MACAddress)
        {
            LicenseResponse response = new LicenseResponse(true, "");

            if (m_licenseHandler == null)
            {
                response.Set(false, "Could not connect to SabreTooth license server");
                return response;
            }
            // Auditing first refreshes the table, so the already-checked-out test below sees
            // current server state.
            AuditLicenses(licenseType);

            // A repeated checkout from the same agent succeeds without taking another seat.
            if (isCheckedOut(licenseType, MACAddress))
            {
                response.Set(true, "Already checked out");
                return response;
            }

            ILicense license = getLicense(licenseType);
            if (license == null)
            {
                response.Set(false, string.Format("No such license type '{0}'", licenseType));
                return response;
            }

            string licenseID = license.LicenseID();

            // The server returns zero when it grants no checkout; for a uint the test below only
            // catches that value.
            uint checkoutID = m_licenseHandler.LcCheckoutLicense(licenseID, 1, "localhost", Environment.UserName, MACAddress, Process.GetCurrentProcess().Id);
            if (checkoutID <= 0)
            {
                response.Set(false, "Could not checkout a license.");
                return response;
            }

            // The handle is stored so isLicensed and the audit can later walk this license's
            // checkouts.
            uint licenseHandle = m_licenseHandler.LcFindLicense(licenseID, checkoutID);
            license.Set(checkoutID, licenseHandle, MACAddress);

            // Replaces any earlier record for this agent.
            m_checkoutTable[MACAddress] = license;

            response.Set(true, "");
            return response;
        }

        LicenseResponse ILicenser.checkin(LicenseType licenseType, string MACAddress)
        {
            LicenseResponse response = new LicenseResponse();

            if (m_licenseHandler == null)
            {
                response.Set(false, "Could not connect to SabreTooth license server");
                return response;
            }
            AuditLicenses(licenseType);

            // The record is found by agent alone; licenseType only selects what gets audited.
            ILicense license = (ILicense)m_checkoutTable[MACAddress];
            if (license == null)
            {
                // Checking in something not held is still reported as success.
                response.Set(true, "License not checked out.");
                return response;
            }

            UInt32 checkoutID = license.GetCheckOut();

            // Errors from the server's checkin are ignored, so the local entry is removed either
            // way.
            try
            {
                m_licenseHandler.LcCheckinLicense(checkoutID);
            }
            catch (Exception)
            {
            }

            m_checkoutTable.Remove(MACAddress);
            response.Set(true, "");
            return response;
        }

        LicenseResponse ILicenser.isLicensed(LicenseType licenseType, string MACAddress)
        {
            return isCheckedOutInternal(licenseType, MACAddress);
        }

        #endregion

        private LicenseResponse isCheckedOutInternal(LicenseType licenseType, string MACAddress)
        {
            LicenseResponse response = new LicenseResponse(true, "");
            //The checkout might go away at some point, so keep that in mind

            ILicense license = (ILicense)m_checkoutTable[MACAddress];
            // Lookup is by agent alone; licenseType is not consulted here.
            if (license == null)
            {
                response.Set(false, "No check out found.");
                return response;
            }

            UInt32 checkoutID = license.GetCheckOut();
            UInt32 licenseID = license.GetLicense();


            // Passing 0 asks for the first checkout of the stored handle, which may belong to any
            // agent. Zero means none remain, so the cached entry is dropped. Otherwise that first
            // checkout ID becomes the message, for example "9" even if the record holds 7.
            UInt32 cid = m_licenseHandler.LcFindCheckout(licenseID, 0);
            if (cid <= 0)
            {
                m_checkoutTable.Remove(MACAddress);
                response.Set(false, "License is no longer valid.");
                return response;

            }
            response.Set(true, cid.ToString());
            return response;
        }

        /// <summary>
        /// Besides answering, this can remove a stale table entry through isCheckedOutInternal.
        /// </summary>
        private bool isCheckedOut(LicenseType licenseType, string MACAddress)
        {
            LicenseResponse response = isCheckedOutInternal(licenseType, MACAddress);
            return response.success;
        }

        /// <summary>
        /// Returns a new, empty record on every call, or null for an unmapped value.
        /// </summary>
        private static FloatingLicense getLicense(LicenseType licenseType)
        {
            switch (licenseType)
            {
                case LicenseType.MacLicense:
                    return new MacLicense();
            }
            return null;
        }

        /// <summary>
        /// Resolves the server license name through a throwaway record.
        /// </summary>
        private static string getLicenseID(LicenseType licenseType)
        {
            ILicense license = getLicense(licenseType);
            return license.LicenseID();
        }

        /** AuditLicenses
         * Use the license server to audit licenses. Since this is a floating license, we must keep track of whose still checking out the license
         * 
         * 1.) Get all current checkouts and put them in a hash table, so that we can keep track of them when we're done.
         * 
         * 2.) For each license entry that we have, make sure that the processID matches... in that case, the version created us.
         *      If a match is found, keep the checkout ID.
         * 
         */
        private static void AuditLicenses(LicenseType licenseType)
        {
            if (m_licenseHandler == null)
                return;
            if (m_checkoutTable == null)
                return;

            // If the audit call throws, the COM object is recreated once and audited again; a
            // second failure propagates to the caller.
            try
            {
                m_licenseHandler.LcAuditLicenses();
            }
            catch (Exception)
            {
                Type licenseHandlerType = Type.GetTypeFromProgID("LicenseServer.LicenseHandler", null, true);
                m_licenseHandler = (ILicenseHandler)Activator.CreateInstance(licenseHandlerType);
                m_licenseHandler.LcAuditLicenses();
            }

            string licenseID = getLicenseID(licenseType);
            // Passing 0 starts the search; a zero handle means the server has no license with this
            // ID.
            UInt32 handle = m_licenseHandler.LcFindLicense(licenseID, 0);
            if (handle == 0)
                return; //There is no such license.

            // LcFindCheckout(handle, previous) walks the license's checkouts. 0 starts the walk,
            // each returned ID is the cursor for the next step, and 0 ends it. The loop variable
            // holds the current checkout ID.
            UInt32 checkoutCount = m_licenseHandler.LcFindCheckout(handle, 0);

            // Remember all checkouts.
            while (checkoutCount != 0)
            {
                string agentName = m_licenseHandler.LcGetCheckoutAgent(checkoutCount);
                int processID = m_licenseHandler.LcGetCheckoutProcessId(checkoutCount);
                // Only agents missing from the table are adopted; existing records are left to the
                // validity pass below.
                if (m_checkoutTable.ContainsKey(agentName) == false)
                {
                    ILicense l = getLicense(licenseType);
                    // A checkout owned by another process is duplicated under this process's ID,
                    // and the record points at the new checkout. Resetting the cursor to 0
                    // restarts the walk from the first checkout; this agent is now in the table,
                    // so it is not adopted again.
                    if (processID != Process.GetCurrentProcess().Id)
                    {
                        //We have to checkout the license a second time, once for us and once for the version that is still up
                        uint newCheckout = m_licenseHandler.LcCheckoutLicense(licenseID, 1, "localhost", Environment.UserName, agentName, Process.GetCurrentProcess().Id);
                        l.Set(newCheckout, handle, agentName);
                        m_checkoutTable[agentName] = l;
                        checkoutCount = 0;
                    }
                    else
                    {
                        // A checkout already owned by this process is adopted as it stands.
                        l.Set(checkoutCount, handle, agentName);
                        m_checkoutTable[agentName] = l;
                    }
                }
                Console.WriteLine("a " + checkoutCount);
                checkoutCount = m_licenseHandler.LcFindCheckout(handle, checkoutCount);
            }

            // Remove all checkouts that are not valid.
            ArrayList invalidCheckouts = new ArrayList();

            // Second pass over every table entry, of any license type. A record whose checkout the
            // server no longer lists for this agent and process is checked out again. If the
            // server refuses, the agent is marked for removal.
            foreach (string agentName in m_checkoutTable.Keys)
            {

                ILicense l = (ILicense)m_checkoutTable[agentName];
                if (isCheckedOut(l) == false)
                {
                    checkoutCount = m_licenseHandler.LcCheckoutLicense(l.LicenseID(), 1, "localhost", Environment.UserName, agentName, Process.GetCurrentProcess().Id);
                    if (checkoutCount == 0)
                    {
                        //Remove this agent
                        invalidCheckouts.Add(agentName);
                    }
                    else
                    {
                        l.Set(checkoutCount, l.GetLicense(), l.GetMACAddress());
                    }
                }

            }
            // Removal waits until after the loop because a Hashtable cannot change while its keys
            // are being enumerated.
            foreach (string invalidCheckout in invalidCheckouts)
            {
                m_checkoutTable.Remove(invalidCheckout);
            }
        }

        /// <summary>
        /// True only when the stored checkout ID appears among the server's checkouts for the
        /// stored handle, and that checkout belongs to the stored agent and to the current process.
        /// </summary>
        private static bool isCheckedOut(ILicense license)
        {
            int pid = Process.GetCurrentProcess().Id;
            UInt32 cLicense, cCheckout;
            string cAddr;

            license.Get(out cCheckout, out cLicense, out cAddr);
            // A zero handle means the record was never filled, so there is nothing to look up.
            if (cLicense == 0)
                return false;

            uint cID = m_licenseHandler.LcFindCheckout(cLicense, 0);
            while (cID != 0)
            {
                if (cID == cCheckout)
                {
                    string agentName = m_licenseHandler.LcGetCheckoutAgent(cID);
                    int processID = m_licenseHandler.LcGetCheckoutProcessId(cID);
                    if (agentName == cAddr && processID == pid)
                    {
                        return true;
                    }
                }
                cID = m_licenseHandler.LcFindCheckout(cLicense, cID);
            }
            return false;
        }
    }
}
