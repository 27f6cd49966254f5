// Stand-in for UnityEngine.Purchasing.Security's receipt validation: holds no key and refuses every receipt.
using System;

namespace UnityEngine.Purchasing.Security
{
    /// <summary>Receipt check; without a key no receipt can be proven, so Validate always throws.</summary>
    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] _googlePublicKey, byte[] _appleRootCert, string _appBundleId)
        {
        }

        public IPurchaseReceipt[] Validate(string _receipt)
        {
            throw new IAPSecurityException("receipt refused: no validation key");
        }
    }

    public class IAPSecurityException : Exception
    {
        internal IAPSecurityException(string _message) : base(_message)
        {
        }
    }

    public interface IPurchaseReceipt
    {
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public string productID { get; private set; }
        public string packageName { get; private set; }
        public string transactionID { get; private set; }
    }

    public class AppleInAppPurchaseReceipt : IPurchaseReceipt
    {
        public string productID { get; private set; }
        public string transactionID { get; private set; }
    }
}
