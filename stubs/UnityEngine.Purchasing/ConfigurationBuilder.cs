// Stand-in for UnityEngine.Purchasing's product configuration (billing stand-in; no store behind it).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    /// <summary>The products the game offers.</summary>
    public class ConfigurationBuilder
    {
        internal readonly List<string> productIds = new List<string>();

        public static ConfigurationBuilder Instance(IPurchasingModule _first, params IPurchasingModule[] _rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string _id, ProductType _type, IDs _storeIDs)
        {
            // Only the id is kept. The type and the store ids are ignored, whereas Unity's builder
            // records a full product definition.
            productIds.Add(_id);
            return this;
        }
    }

    public enum ProductType
    {
        Consumable
    }

    /// <summary>A product's id in each store, filled as {{id, store}, ...}.</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> idByStore = new Dictionary<string, string>();

        public void Add(string _id, string _store)
        {
            idByStore[_store] = _id;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return idByStore.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }
}
