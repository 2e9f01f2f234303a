// Stand-in for the engine's purchasing API (UnityEngine.Purchasing): a store that initialises on a
// later frame with the products added, prices them from its own catalogue setting, and answers
// every purchase unpaid (OnPurchaseFailed) unless a test sets AnswersPaid, which sends
// ProcessPurchase with a receipt. Restoring restores nothing. Each store call is printed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    // Host side: the stand-in store's catalogue and its answer to purchases.
    public static class StoreStandIn
    {
        public static string PriceString;
        public static decimal Price;
        public static string CurrencyCode;
        public static bool AnswersPaid;

        static StoreStandIn()
        {
            Clear();
            EngineHost.Resetting += Clear;
        }

        private static void Clear()
        {
            PriceString = "$2.99";
            Price = 2.99m;
            CurrencyCode = "USD";
            AnswersPaid = false;
        }
    }

    public enum ProductType
    {
        NonConsumable
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    public enum InitializationFailureReason
    {
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product p, PurchaseFailureReason r);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public string storeSpecificId { get; internal set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public decimal localizedPrice { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly List<Product> mProducts;

        internal ProductCollection(List<Product> products)
        {
            mProducts = products;
        }

        public Product WithID(string id)
        {
            return mProducts.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<string> mProductIds = new List<string>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        /// <summary>
        /// The type argument is dropped and only the id is kept, whereas the real builder records
        /// each product's type in its definition.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            mProductIds.Add(id);
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            ServiceHost.Print("Store", "Initialize", builder.mProductIds.ToArray());
            StandInStore store = new StandInStore(listener, builder.mProductIds);
            ServiceHost.Later(0, () => listener.OnInitialized(store, store));
        }
    }

    internal class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private readonly IStoreListener mListener;
        private int mTransactions;

        public ProductCollection products { get; }

        internal StandInStore(IStoreListener listener, List<string> ids)
        {
            mListener = listener;
            List<Product> list = new List<Product>();
            foreach (string id in ids)
            {
                Product product = new Product();
                product.definition = new ProductDefinition { id = id, storeSpecificId = id };
                // Every product takes the same price from StoreStandIn as it stands at Initialize;
                // later changes to StoreStandIn don't reach products already built, unlike a real
                // store that prices each product separately.
                product.metadata = new ProductMetadata
                {
                    localizedPriceString = StoreStandIn.PriceString,
                    localizedPrice = StoreStandIn.Price,
                    isoCurrencyCode = StoreStandIn.CurrencyCode
                };
                product.availableToPurchase = true;
                list.Add(product);
            }
            products = new ProductCollection(list);
        }

        public void InitiatePurchase(Product product)
        {
            bool paid = StoreStandIn.AnswersPaid;
            ServiceHost.Print("Store", "InitiatePurchase", product.definition.id, paid ? "answers paid" : "answers unpaid");
            if (paid)
            {
                mTransactions++;
                product.receipt = "{\"Store\":\"StandInStore\",\"TransactionID\":\"" + mTransactions + "\",\"Payload\":\"\"}";
                // Whatever ProcessPurchase returns is ignored, while the real store holds a
                // Pending purchase until it is confirmed; transaction ids count 1, 2, 3 per store.
                ServiceHost.Later(0, () => mListener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product }));
            }
            else
            {
                ServiceHost.Later(0, () => mListener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
            }
        }

        public T GetExtension<T>()
        {
            return this is T extension ? extension : default(T);
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            ServiceHost.Print("Store", "RestoreTransactions", "nothing to restore");
            ServiceHost.Later(0, () => callback(true));
        }
    }
}
