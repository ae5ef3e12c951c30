// Stand-in for the fairuse COM library LXFAIRUSELib (licence store of the installed products).
// The licence store can't be had here: Open finds no licence for any product code, so every
// lookup is refused and no serial number or product code is ever handed out.
namespace LXFAIRUSELib
{
    /// <summary>Licence information of one product (serial numbers and the product codes they unlock).</summary>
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
    }

    /// <summary>The COM class behind IFairUse7.</summary>
    public class FairUse7Class : IFairUse7
    {
        private string _serialNrList = string.Empty;

        public bool Open(string productCode)
        {
            // No licence store: every product is refused.
            _serialNrList = string.Empty;
            return false;
        }

        public string GetSerialNrList()
        {
            return _serialNrList;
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
    }
}
