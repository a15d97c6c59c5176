// Stand-in for Unity IAP's products (UnityEngine.Purchasing): the products configured, with no store prices (no store is reached).
using System;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public class ProductDefinition
    {
        internal ProductDefinition(string id)
        {
            this.id = id;
            storeSpecificId = id;
        }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; } = "";
        public decimal localizedPrice { get; }
        public string isoCurrencyCode { get; } = "";
    }

    public class Product
    {
        internal Product(string id)
        {
            definition = new ProductDefinition(id);
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        // No store has listed it: none is reached.
        public bool availableToPurchase { get { return false; } }
        // Set when a purchase is paid.
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] products)
        {
            all = products;
        }

        public Product[] all { get; private set; }

        public Product WithID(string id)
        {
            return Array.Find(all, p => p.definition.id == id);
        }
    }
}
