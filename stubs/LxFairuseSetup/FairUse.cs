// Stand-in for the fairuse COM library LXFAIRUSELib (class FairUse, interface IFairUse7) that
// Valvavel.ReleaseEngineering.LicenseManager calls. The real module checks licences; it is not
// available here, so this stand-in refuses every start-module key and holds no licence: no serial
// number, no option bit. It never makes or accepts a key.
using System;
using System.Runtime.InteropServices;

namespace LXFAIRUSELib
{
    public interface IFairUse7
    {
        void StartModule(string key);
        void SetEnvironment(string productId, string pathToFairUseXml);
        object GetSerialNrInfoForProductCode(string productCode);
        string GetAllSerialNrList();
        int IsOption(string optionName);
    }

    public class FairUse : IFairUse7
    {
        private bool _started;
        private string _productId;
        private string _path;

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
            _productId = productId;
            _path = pathToFairUseXml;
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
}
