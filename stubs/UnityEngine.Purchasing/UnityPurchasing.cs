// Stand-in for UnityEngine.Purchasing's store (billing stand-in): products initialize, every purchase answers unpaid.
using System;
using System.Collections.Generic;
using System.Globalization;
using StandIn;

namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        /// <summary>On a later frame hands the listener a store holding the builder's products.</summary>
        public static void Initialize(IStoreListener _listener, ConfigurationBuilder _builder)
        {
            StandInStore store = new StandInStore(_listener, _builder.productIds);
            // Initialization always succeeds here, even with no products. Unity instead calls
            // OnInitializeFailed when no product is available.
            ServiceRunner.NextFrame(() => _listener.OnInitialized(store, store));
        }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController _controller, IExtensionProvider _extensions);
        void OnInitializeFailed(InitializationFailureReason _error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs _e);
        void OnPurchaseFailed(Product _product, PurchaseFailureReason _reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product _product, string _payload);
    }

    public interface IExtensionProvider
    {
    }

    public enum InitializationFailureReason
    {
    }

    public enum PurchaseFailureReason
    {
        SignatureInvalid,
        UserCancelled
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public class Product
    {
        internal readonly string id;

        internal Product(string _id, ProductMetadata _metadata)
        {
            id = _id;
            metadata = _metadata;
        }

        public ProductMetadata metadata { get; private set; }
        public string receipt { get; internal set; }
    }

    public class ProductMetadata
    {
        internal ProductMetadata(decimal _price, string _currency)
        {
            localizedPrice = _price;
            isoCurrencyCode = _currency;
            localizedPriceString = _price.ToString("0.00", CultureInfo.InvariantCulture) + " " + _currency;
        }

        public decimal localizedPrice { get; private set; }
        public string localizedPriceString { get; private set; }
        public string isoCurrencyCode { get; private set; }
    }

    public class ProductCollection
    {
        private readonly List<Product> all;

        internal ProductCollection(List<Product> _all)
        {
            all = _all;
        }

        public Product WithID(string _id)
        {
            return all.Find(p => p.id == _id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product _product)
        {
            purchasedProduct = _product;
        }

        public Product purchasedProduct { get; private set; }
    }

    /// <summary>The store: no payment is possible, so a purchase answers unpaid unless a test marked it paid.</summary>
    internal class StandInStore : IStoreController, IExtensionProvider
    {
        private readonly IStoreListener listener;

        internal StandInStore(IStoreListener _listener, List<string> _ids)
        {
            listener = _listener;
            List<Product> all = new List<Product>();
            foreach (string id in _ids)
            {
                all.Add(new Product(id, new ProductMetadata(Engine.StorePrice, Engine.StoreCurrency)));
            }
            products = new ProductCollection(all);
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(Product _product, string _payload)
        {
            if (Engine.nextPurchasePaid)
            {
                Engine.nextPurchasePaid = false;
                _product.receipt = "{\"store\":\"StandIn\",\"productId\":\"" + _product.id + "\",\"transactionId\":\"" + Guid.NewGuid().ToString("N") + "\",\"payload\":\"" + _payload + "\"}";
                ServiceRunner.NextFrame(() => listener.ProcessPurchase(new PurchaseEventArgs(_product)));
            }
            else
            {
                // No purchase dialog exists, so an unmarked purchase is always reported as
                // cancelled by the user.
                ServiceRunner.NextFrame(() => listener.OnPurchaseFailed(_product, PurchaseFailureReason.UserCancelled));
            }
        }
    }
}
