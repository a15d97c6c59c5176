// Stand-in for Unity IAP (UnityEngine.Purchasing): initialization hands the configured products to the listener; a
// purchase is answered unpaid (OnPurchaseFailed, PaymentDeclined) unless a test has called TestApprovePurchase for that
// product, in which case it is paid once: it gets a transaction id and a receipt and goes to ProcessPurchase.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    public enum AppStore { NotSpecified, GooglePlay, AmazonAppStore, AppleAppStore }

    public class StandardPurchasingModule
    {
        private static StandardPurchasingModule instance;

        public static StandardPurchasingModule Instance()
        {
            return instance ?? (instance = new StandardPurchasingModule());
        }

        // The store of the platform the player runs as.
        public AppStore appStore
        {
            get
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.Android: return AppStore.GooglePlay;
                    case RuntimePlatform.IPhonePlayer: return AppStore.AppleAppStore;
                    default: return AppStore.NotSpecified;
                }
            }
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<Product> products = new List<Product>();
        internal StandardPurchasingModule module;

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder { module = module };
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!products.Exists(p => p.definition.id == id))
            {
                products.Add(new Product(id));
            }
            return this;
        }
    }

    public static class UnityPurchasing
    {
        private static readonly List<string> approved = new List<string>();

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            listener.OnInitialized(new StoreController(listener, builder), new ExtensionProvider());
        }

        // Tests only: the next purchase of this product is paid.
        public static void TestApprovePurchase(string productId)
        {
            approved.Add(productId);
        }

        private class ExtensionProvider : IExtensionProvider
        {
        }

        private class StoreController : IStoreController
        {
            private readonly IStoreListener listener;
            private readonly AppStore store;
            private readonly List<Product> pending = new List<Product>();

            public StoreController(IStoreListener listener, ConfigurationBuilder builder)
            {
                this.listener = listener;
                store = builder.module.appStore;
                products = new ProductCollection(builder.products.ToArray());
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(Product product)
            {
                if (!approved.Remove(product.definition.id))
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.transactionID = Guid.NewGuid().ToString("N");
                product.receipt = JsonConvert.SerializeObject(new Dictionary<string, string> { { "Store", store.ToString() }, { "TransactionID", product.transactionID }, { "Payload", "" } });
                if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending)
                {
                    pending.Add(product);
                }
            }

            public void ConfirmPendingPurchase(Product product)
            {
                pending.Remove(product);
            }
        }
    }
}
