// Stand-in for the fairuse COM library LXFAIRUSELib (licence store and licence module of the installed
// products), called by the installation service (018: FairUse7Class) and the setup's licence manager
// (019: FairUse). The real library checks licences; it can't be had here, so this stand-in holds no
// licence: every start-module key is refused, no product code has a licence record, and no serial
// number, product code or option bit is ever handed out. It never makes or accepts a key.
using System;
using System.Runtime.InteropServices;

namespace LXFAIRUSELib
{
    /// <summary>Licence information of the installed products.</summary>
    public interface IFairUse7
    {
        /// <summary>Opens the licence record of the given MSI product code; false when none is found.</summary>
        bool Open(string productCode);

        /// <summary>The serial numbers of the open licence record, ';'-separated.</summary>
        string GetSerialNrList();

        /// <summary>The product code a serial number belongs to.</summary>
        string GetProductCodeFromSerialNr(string serialNr);

        /// <summary>The product name a serial number belongs to.</summary>
        string GetProductNameFromSerialNr(string serialNr);

        void StartModule(string key);
        void SetEnvironment(string productId, string pathToFairUseXml);
        object GetSerialNrInfoForProductCode(string productCode);
        string GetAllSerialNrList();
        int IsOption(string optionName);
    }

    /// <summary>The COM class behind IFairUse7.</summary>
    public class FairUse7Class : IFairUse7
    {
        private bool _started;

        public bool Open(string productCode)
        {
            // No licence store: every product is refused.
            return false;
        }

        public string GetSerialNrList()
        {
            return string.Empty;
        }

        public string GetProductCodeFromSerialNr(string serialNr)
        {
            // No licence record holds this serial number.
            return string.Empty;
        }

        public string GetProductNameFromSerialNr(string serialNr)
        {
            return string.Empty;
        }

        /// <summary>Refuses every key: the licence module cannot be started here.</summary>
        public void StartModule(string key)
        {
            _started = false;
            throw new COMException("fairuse module: start-module key refused");
        }

        public void SetEnvironment(string productId, string pathToFairUseXml)
        {
            if (!_started)
            {
                throw new COMException("fairuse module not started");
            }
        }

        /// <summary>No licence is held, so no product code has a serial number.</summary>
        public object GetSerialNrInfoForProductCode(string productCode)
        {
            throw new ArgumentException("no serial number for product code " + productCode, nameof(productCode));
        }

        public string GetAllSerialNrList()
        {
            return string.Empty;
        }

        /// <summary>No option bit is set without a licence.</summary>
        public int IsOption(string optionName)
        {
            return 0;
        }
    }

    /// <summary>The name under which the licence manager creates the COM class.</summary>
    public class FairUse : FairUse7Class
    {
    }
}
