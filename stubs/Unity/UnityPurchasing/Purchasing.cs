// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that initializes the builder's products on a later frame at the prices of its catalogue (catalogue.tsv)
// and answers every purchase unpaid unless a test set it paid.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public interface IPurchasingModule { }
    public interface IExtensionProvider { }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule s_Instance = new StandardPurchasingModule();
        StandardPurchasingModule() { }
        public static StandardPurchasingModule Instance() => s_Instance;
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        ConfigurationBuilder() { }

        /// <summary>
        /// The modules passed in are ignored; every builder starts empty and knows only the store
        /// this stub simulates.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.RemoveAll(p => p.id == id);
            products.Add(new ProductDefinition(id, id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
        public ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; }
        public string localizedTitle { get; }
        public string localizedDescription { get; }
        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString; localizedTitle = title; localizedDescription = description;
            isoCurrencyCode = currencyCode; this.localizedPrice = localizedPrice;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool availableToPurchase { get; }
        public string transactionID { get; internal set; }
        /// <summary>Unity IAP's unified receipt (JSON with Store, TransactionID, Payload); null without a purchase.</summary>
        public string receipt { get; internal set; }

        /// <summary>A product the store does not sell (no metadata) is unavailable, with an empty price.</summary>
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata ?? new ProductMetadata("", "", "", "", 0m);
            availableToPurchase = metadata != null;
        }
    }

    public class ProductCollection
    {
        readonly List<Product> list;
        internal ProductCollection(List<Product> list) { this.list = list; }
        /// <summary>Null for an id that was not configured.</summary>
        public Product WithID(string id) => list.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
    }

    public static class UnityPurchasing
    {
        /// <summary>The listener hears OnInitialized (or OnInitializeFailed without products) on a later frame.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var definitions = builder.products.ToList();
            EngineLoop.Post(() =>
            {
                // Failure comes here only when no product was added; products missing from the
                // catalogue still initialize, as unavailable, whereas Unity IAP reports
                // NoProductsAvailable when the store returns none of them.
                if (definitions.Count == 0) { listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable); return; }
                var products = definitions.Select(d => new Product(d, StandInStore.MetadataFor(d.id))).ToList();
                listener.OnInitialized(new StandInStore.Controller(listener, new ProductCollection(products)), new StandInStore.Extensions());
            });
        }
    }

    /// <summary>
    /// Test hooks of the billing stand-in. Every purchase is declined unless a test calls SetPaid(true); a paid
    /// purchase comes with a receipt that carries no signature (no key is made), so the receipt check refuses it.
    /// </summary>
    public static class StandInStore
    {
        /// <summary>The store's catalogue: product id, local price string, ISO currency and price, tab-separated.</summary>
        static readonly Dictionary<string, ProductMetadata> s_Prices = new System.IO.StreamReader(typeof(StandInStore).Assembly.GetManifestResourceStream("catalogue.tsv"))
            .ReadToEnd().Split('\n').Where(l => l.Trim() != "").Select(l => l.TrimEnd('\r').Split('\t'))
            .ToDictionary(f => f[0], f => new ProductMetadata(f[1], f[0], "", f[2], decimal.Parse(f[3], CultureInfo.InvariantCulture)));
        static readonly List<string> s_Purchases = new List<string>();
        static int s_Order;

        public static bool Paid { get; private set; }
        public static void SetPaid(bool paid) => Paid = paid;

        /// <summary>Product ids passed to InitiatePurchase, in order.</summary>
        public static IReadOnlyList<string> Purchases => s_Purchases.ToArray();

        public static void Reset()
        {
            Paid = false;
            s_Purchases.Clear();
        }

        internal static ProductMetadata MetadataFor(string id)
            => s_Prices.GetValueOrDefault(id);

        internal sealed class Extensions : IExtensionProvider { }

        internal sealed class Controller : IStoreController
        {
            readonly IStoreListener listener;
            public ProductCollection products { get; }

            internal Controller(IStoreListener listener, ProductCollection products) { this.listener = listener; this.products = products; }

            public void InitiatePurchase(Product product)
            {
                s_Purchases.Add(product?.definition.id);
                bool paid = Paid;
                EngineLoop.Post(() =>
                {
                    if (product == null || products.WithID(product.definition.id) == null)
                    {
                        listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                        return;
                    }
                    if (!paid)
                    {
                        listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                        return;
                    }
                    s_Order++;
                    string transaction = "STANDIN." + s_Order.ToString(CultureInfo.InvariantCulture);
                    var purchase = new Dictionary<string, object>
                    {
                        ["orderId"] = transaction,
                        ["packageName"] = Application.identifier,
                        ["productId"] = product.definition.storeSpecificId,
                        ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                        ["purchaseState"] = 0,
                        ["purchaseToken"] = "standin-token-" + s_Order.ToString(CultureInfo.InvariantCulture),
                    };
                    var payload = new Dictionary<string, object>
                    {
                        ["json"] = Newtonsoft.Json.JsonConvert.SerializeObject(purchase),
                        ["signature"] = "",   // nobody holds a key to sign it
                    };
                    var receipt = new Dictionary<string, object>
                    {
                        ["Store"] = "GooglePlay",
                        ["TransactionID"] = transaction,
                        ["Payload"] = Newtonsoft.Json.JsonConvert.SerializeObject(payload),
                    };
                    product.transactionID = transaction;
                    product.receipt = Newtonsoft.Json.JsonConvert.SerializeObject(receipt);
                    // The value ProcessPurchase returns is ignored, so a Pending answer is never
                    // delivered again, whereas Unity IAP keeps that transaction open and replays
                    // it on the next initialization until ConfirmPendingPurchase is called.
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                });
            }

            /// <summary>
            /// Does nothing here; in Unity IAP this completes a purchase that ProcessPurchase left
            /// Pending.
            /// </summary>
            public void ConfirmPendingPurchase(Product product) { }
        }
    }
}
