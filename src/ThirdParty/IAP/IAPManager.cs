using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace ThirdParty.IAP
{
    /// <summary>
    /// The In-App purchasing script manager for the game.
    /// </summary>
    public class IAPManager : MonoBehaviour, IStoreListener
    {
        /// <summary>
        /// Raised with true from OnInitialized and false from OnInitializeFailed; a failed init is
        /// not retried here.
        /// </summary>
        public UnityAction<bool> OnInAppPurchaseInitialized; // Is the InApp Purchase Initialized or not?
        /// <summary>
        /// Arguments are product ID, purchase token and transaction ID, raised only for Google Play
        /// receipts that pass validation.
        /// </summary>
        public UnityAction<string, string, string> OnInAppPurchaseSuccessful; // Was the purchase successful or not?
        /// <summary>
        /// The bool is true for real failures and false only when the user cancelled.
        /// </summary>
        public UnityAction<string, bool> OnInAppPurchaseFailed;
        /// <summary>
        /// Static so a second IAPManager instance still sees an already initialized store and skips
        /// Init.
        /// </summary>
        private static IStoreController m_StoreController; // The Unity Purchasing system.
        private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.
        private List<string> productIDs; // List of Product IDs
        private static IAPManager _instance;
        /// <summary>
        /// Lazily creates a persistent GameObject on first access, so the manager outlives scene
        /// loads.
        /// </summary>
        public static IAPManager SharedInstance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject go = new GameObject("_IAPManager");
                    _instance = go.AddComponent<IAPManager>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }

        public void Init(List<string> productIDs)
        {
            // Init is ignored once the store controller exists; a later product list passed here
            // has no effect.
            if (m_StoreController == null)
            {
                this.productIDs = productIDs;
                // Begin to configure our connection to Purchasing
                InitializePurchasing();
            }
        }

        /// <summary>
        /// Get the Product localized price string with currency according to Product ID
        /// </summary>
        /// <param name="productID"> The Product ID registered on the developer account</param>
        /// <returns> Product price prefixed with Currency</returns>
        public string GetProductLocalizedPriceString(string productID)
        {
            // Before initialization the price is an empty string, so callers must tolerate a blank
            // label.
            if (IsInitialized())
            {
                // WithID returns null for an ID not configured at Init, which makes this line
                // throw.
                return m_StoreController.products.WithID(productID).metadata.localizedPriceString;
            }
            return (string.Empty);
        }

        public string GetProductCurrencyCode(string productID)
        {
            if (IsInitialized())
            {
                // Same lookup as the price; an unknown product ID throws rather than returning
                // empty.
                return m_StoreController.products.WithID(productID).metadata.isoCurrencyCode;
            }
            return (string.Empty);
        }

        /// <summary>
        /// Initialize the Purchasing system by providing it the prodcut IDs
        /// </summary>
        private void InitializePurchasing(bool forced = false)
        {
            // If we have already connected to Purchasing
            // Then we need not intialize again.
            if (IsInitialized() && !forced)
            {
                // The forced flag bypasses this so a duplicate transaction can rebuild the store
                // connection.
                return;
            }

            // Create a builder, first passing in a suite of Unity provided stores.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            // Add productIDs given to our builder
            for (int i = 0; i < productIDs.Count; i++)
            {
                // Every ID is registered as consumable, so purchases can be bought again once
                // confirmed.
                builder.AddProduct(productIDs[i], ProductType.Consumable);
            }
            // Initialization is asynchronous; the result arrives through OnInitialized or
            // OnInitializeFailed.
            UnityPurchasing.Initialize(this, builder);
        }

        /// <summary>
        /// Check if the current IAPManager has been initialized
        /// </summary>
        /// <returns> Returns if the IAPManager is initialized</returns>
        private bool IsInitialized()
        {
            // Only say we are initialized if both are initialized
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }

        /// <summary>
        /// Buy a consumable type product by providing it product ID
        /// </summary>
        /// <param name="productID"> The Product ID<p>Pass one of the IAPProducts from IAPProducts.cs</p></param>
        public void BuyConsumable(string productID)
        {
            if (IsInitialized())
            {
                // Try to find the Product by looking it up in the controller
                Product product = m_StoreController.products.WithID(productID);

                // A null product means the ID was not in the list given to Init.
                if (product != null && product.availableToPurchase)
                {
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    m_StoreController.InitiatePurchase(product);
                }
                else
                {
                    // The product ID argument has no placeholder in the format string, so the
                    // message never includes it.
                    if (OnInAppPurchaseFailed != null)
                        OnInAppPurchaseFailed(String.Format("BuyProduct FAIL. Not purchasing product, either is not found or is not available for purchase", productID), true);
                }
            }
            else
            {
                Debug.Log("BuyProductID FAIL. Not initialized.");
                if (OnInAppPurchaseFailed != null)
                    OnInAppPurchaseFailed("BuyProduct FAIL. Not initialized.", true);
            }
        }

        public void ConfirmPendingPurchase(string productID)
        {
            if (IsInitialized())
            {
                Product product = m_StoreController.products.WithID(productID);
                // This only has effect for purchases left pending; ProcessPurchase here always
                // returns Complete.
                m_StoreController.ConfirmPendingPurchase(product);
            }
        }

        #region InterfaceImplementation

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Debug.Log("OnInitialized: PASS");

            // Overall Purchasing system, configured with products for this application.
            m_StoreController = controller;
            // Store specific subsystem, for accessing device-specific store features.
            m_StoreExtensionProvider = extensions;

            if (OnInAppPurchaseInitialized != null)
                OnInAppPurchaseInitialized(true);
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
            if (OnInAppPurchaseInitialized != null)
                OnInAppPurchaseInitialized(false);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            // Stays true unless validation throws; receipts that are not Google Play receipts
            // raise no success event.
            bool validPurchase = true;

            // Prepare the validator with the secrets we prepared in the Editor
            // obfuscation window.

            var validator = new CrossPlatformValidator(GooglePlayTangle.Data(),
                AppleTangle.Data(), Application.identifier);

            try
            {
                // On Google Play, result has a single product ID.
                // On Apple stores, receipts contain multiple products.
                var result = validator.Validate(args.purchasedProduct.receipt);
                // An Apple receipt can list several products, each of which is visited.
                foreach (IPurchaseReceipt productReceipt in result)
                {
                    // Only Google Play receipts carry the purchase token and transaction ID passed
                    // to listeners.
                    GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
                    if (null != google)
                    {
                        if (validPurchase)
                        {
                            if (OnInAppPurchaseSuccessful != null)
                                OnInAppPurchaseSuccessful(productReceipt.productID, google.purchaseToken, google.transactionID);
                        }
                    }
                }
            }
            catch (IAPSecurityException)
            {
                Debug.Log("Invalid receipt, not unlocking content");
                validPurchase = false;

                if (OnInAppPurchaseFailed != null)
                    OnInAppPurchaseFailed("Invalid receipt, not unlocking content.", true);

                // Always true inside this catch, since validPurchase was just set false.
                if (!validPurchase)
                    IAPAnalytics.TrackEvent(IAPAnalytics.IAPState.validation_error, args.purchasedProduct.definition.storeSpecificId, SharedInstance.GetProductCurrencyCode(args.purchasedProduct.definition.storeSpecificId), string.Empty, string.Empty);

            }
            // Complete is returned even for invalid receipts, so the store never redelivers them.
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
            // The second argument is false only for a user cancel, letting callers skip an error
            // message.
            if (OnInAppPurchaseFailed != null)
                OnInAppPurchaseFailed(string.Format("PurchaseFailureReason: {0}", failureReason), !(failureReason == PurchaseFailureReason.UserCancelled));

            if (failureReason == PurchaseFailureReason.UserCancelled)
                IAPAnalytics.TrackEvent(IAPAnalytics.IAPState.canceled, product.definition.storeSpecificId, SharedInstance.GetProductCurrencyCode(product.definition.storeSpecificId), string.Empty, string.Empty);

            // A duplicate transaction re-runs store initialization so the product list is rebuilt.
            if(failureReason== PurchaseFailureReason.DuplicateTransaction)
            {
                InitializePurchasing(true);
            }
        }
        #endregion
    }
}
