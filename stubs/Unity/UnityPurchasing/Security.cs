// Stand-in for Unity IAP receipt validation (UnityEngine.Purchasing.Security): verifies a Google Play signature with the key it is given and refuses whatever it cannot verify.
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException() { }
        public IAPSecurityException(string message) : base(message) { }
    }

    public class InvalidSignatureException : IAPSecurityException
    {
        public InvalidSignatureException(string message) : base(message) { }
    }

    public class InvalidBundleIdException : IAPSecurityException
    {
        public InvalidBundleIdException(string message) : base(message) { }
    }

    public class InvalidReceiptDataException : IAPSecurityException
    {
        public InvalidReceiptDataException(string message) : base(message) { }
    }

    public interface IPurchaseReceipt
    {
        string productID { get; }
        DateTime purchaseDate { get; }
        string transactionID { get; }
    }

    public enum GooglePurchaseState { Purchased = 0, Cancelled = 1, Refunded = 2 }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public string productID { get; }
        public string transactionID { get; }
        public string packageName { get; }
        public string purchaseToken { get; }
        public DateTime purchaseDate { get; }
        public GooglePurchaseState purchaseState { get; }

        public GooglePlayReceipt(string productID, string transactionID, string packageName, string purchaseToken, DateTime purchaseTime, GooglePurchaseState purchaseState)
        {
            this.productID = productID; this.transactionID = transactionID; this.packageName = packageName;
            this.purchaseToken = purchaseToken; purchaseDate = purchaseTime; this.purchaseState = purchaseState;
        }
    }

    public class CrossPlatformValidator
    {
        readonly byte[] googlePublicKey;
        readonly string appBundleId;

        /// <summary>
        /// appleRootCert is ignored, and Validate refuses every store but Google Play, whereas
        /// Unity IAP's validator also checks Apple receipts against that certificate.
        /// </summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
            this.googlePublicKey = googlePublicKey;
            this.appBundleId = appBundleId;
        }

        /// <summary>
        /// Google Play receipts: the purchase JSON must carry a valid RSA/SHA1 signature under the given public key
        /// (DER SubjectPublicKeyInfo) and the app's package name. Anything else throws IAPSecurityException.
        /// </summary>
        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            JObject receipt, payload;
            try
            {
                receipt = JObject.Parse(unityIAPReceipt ?? "");
            }
            catch (Exception e) { throw new InvalidReceiptDataException("The receipt is not JSON: " + e.Message); }

            string store = (string)receipt["Store"];
            if (store != "GooglePlay")
                throw new IAPSecurityException("Receipts of store '" + store + "' cannot be verified here.");
            if (googlePublicKey == null || googlePublicKey.Length == 0)
                throw new IAPSecurityException("No Google Play public key was given: the receipt cannot be verified.");

            try { payload = JObject.Parse((string)receipt["Payload"] ?? ""); }
            catch (Exception e) { throw new InvalidReceiptDataException("The receipt payload is not JSON: " + e.Message); }
            string json = (string)payload["json"];
            string signature = (string)payload["signature"];
            if (string.IsNullOrEmpty(json) || string.IsNullOrEmpty(signature))
                throw new InvalidSignatureException("The receipt is not signed.");

            bool valid;
            try
            {
                using (RSA rsa = RSA.Create())
                {
                    rsa.ImportSubjectPublicKeyInfo(googlePublicKey, out _);
                    valid = rsa.VerifyData(Encoding.UTF8.GetBytes(json), Convert.FromBase64String(signature), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception e) { throw new InvalidSignatureException("The signature could not be checked: " + e.Message); }
            if (!valid) throw new InvalidSignatureException("The signature does not match the Google Play key.");

            JObject purchase = JObject.Parse(json);
            string package = (string)purchase["packageName"];
            if (package != appBundleId) throw new InvalidBundleIdException("The receipt is for '" + package + "', not '" + appBundleId + "'.");

            long millis = (long?)purchase["purchaseTime"] ?? 0;
            return new IPurchaseReceipt[]
            {
                new GooglePlayReceipt((string)purchase["productId"], (string)purchase["orderId"], package, (string)purchase["purchaseToken"],
                    DateTimeOffset.FromUnixTimeMilliseconds(millis).UtcDateTime, (GooglePurchaseState)((int?)purchase["purchaseState"] ?? 0)),
            };
        }
    }
}
