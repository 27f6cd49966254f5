/*
 * Sells consumable premium packs through Unity IAP and grants their contents once a receipt passes
 * validation. The lazily created singleton loads the PremiumShopItemConfig assets from Resources,
 * registers each under its own Id with its Google Play and App Store ids, and starts
 * UnityPurchasing with itself as the listener. The store later calls OnInitialized, which keeps
 * the controller and raises StoreInitialized. After that, Purchase starts a buy and
 * ProcessPurchase hands the receipt to ValidatePurchaseByReceipt. That method matches the receipt
 * to a config, tracks it, credits the wallet, records statistics, raises PurchaseSucceeded and
 * rechecks promotions; rejections surface through PurchaseFailed.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using aldetor.config;
using aldetor.tracking;
using aldetor.statistics;
using System;
using aldetor.ui;

namespace aldetor
{
    public class PremiumShopManager : IStoreListener
    {
        #region static init
        /// <summary>
        /// Created on the first read of Instance; since the constructor is private, creating it is
        /// also what starts store initialization.
        /// </summary>
        private static PremiumShopManager instance;

        public static PremiumShopManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PremiumShopManager();
                }
                return instance;
            }
        }
        #endregion

        /// <summary>
        /// Filled once in the constructor; the three lookup methods scan it in order and return the
        /// first config whose id matches.
        /// </summary>
        private PremiumShopItemConfig[] shopItems;


        /// <summary>
        /// Null until OnInitialized runs, so IsInitialized, GetStoreProduct and Purchase all depend
        /// on initialization having finished.
        /// </summary>
        private IStoreController storeController;
        private IExtensionProvider extensionProvider;
        private InitializationFailureReason initFailedReason;
        public event System.Action StoreInitialized;
        public event System.Action<PremiumShopItemConfig> PurchaseSucceeded;
        public event System.Action<PurchaseFailureReason> PurchaseFailed;

        public bool IsInitialized
        {
            get
            {
                return storeController != null;
            }
        }

        private PremiumShopManager()
        {
            // Only assets of type PremiumShopItemConfig in the Config folder are returned; other
            // config types there are ignored.
            shopItems = Resources.LoadAll<PremiumShopItemConfig>("Config");

            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            for (int i = 0; i < shopItems.Length; i++)
            {
                PremiumShopItemConfig item = shopItems[i];
                // Every pack is registered as consumable under its config Id, so it can be bought
                // again and each purchase reaches ProcessPurchase; the store-specific ids map that
                // Id to each platform's product.
                builder.AddProduct(item.Id, ProductType.Consumable, new IDs() {
                    {item.GooleId, GooglePlay.Name},
                    {item.AppleId, AppleAppStore.Name}
                });
            }

            // Initialization is asynchronous: the result arrives later through OnInitialized or
            // OnInitializeFailed.
            UnityPurchasing.Initialize(this, builder);
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            // Only logged; storeController stays null, so IsInitialized keeps returning false and
            // no purchase can start.
            Debug.Log("Store not initialized: " + error);
        }

        /// <summary>
        /// Returns true if at least one entry in the validated receipt maps to a known config. Each
        /// matching entry is granted separately, so a receipt holding two valid entries credits the
        /// wallet twice. _track only decides whether the purchase is reported to analytics.
        /// </summary>
        public bool ValidatePurchaseByReceipt(string _receipt, bool _withAnimation, bool _track)
        {
            bool ret = false;

            // Checks the receipt signature locally against the Google Play and Apple key data and
            // the app's bundle identifier.
            var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);
            IPurchaseReceipt[] result = null;

            // A receipt that fails the check throws IAPSecurityException, which is swallowed:
            // result stays null, nothing is granted, no event is raised and the method returns
            // false, though the wallet is still saved below.
            try
            {
                result = validator.Validate(_receipt);
            }
            catch(IAPSecurityException)
            {

            }


            if (result != null)
            {
                for (int i = 0; i < result.Length; i++)
                {
                    IPurchaseReceipt receipt = result[i];

                    // Each entry starts out valid and is rejected by the platform checks below;
                    // testPurchase only flags the tracking call.
                    bool validPurchase = true;
                    bool testPurchase = false;

                    // identify product
                    PremiumShopItemConfig purchasedItem = null;
                    Product storeProduct = null;
                    var transactionId = "empty";

                    // Only the branch for the running platform inspects the entry, so on any other
                    // platform purchasedItem stays null and the entry is reported as failed.
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        GooglePlayReceipt googleReceipt = receipt as GooglePlayReceipt;
                        if (googleReceipt != null)
                        {
                            Debug.Log("receipt: " + googleReceipt.productID);

                            // An entry issued for another package is rejected even if its product
                            // id is known.
                            if (googleReceipt.packageName != Application.bundleIdentifier)
                            {
                                Debug.Log(googleReceipt.packageName + " != " + Application.bundleIdentifier);
                                validPurchase = false;
                            }
                            // A missing transaction id is rejected unless the debug UI is enabled;
                            // in that case the purchase goes through and the next check marks it
                            // as a test purchase.
                            if (googleReceipt.transactionID == null && !ClientInfoManager.Instance.ShowDebugUI)
                            {
                                Debug.Log("trnasction is null? " + (googleReceipt.transactionID == null));
                                validPurchase = false;
                            }
                            if (googleReceipt.transactionID == null)
                            {
                                testPurchase = true;
                            }
                            if (getByGoogleProductId(googleReceipt.productID) == null)
                            {
                                Debug.Log("product id not found: " + googleReceipt.productID);
                                validPurchase = false;
                            }

                            // transactionId keeps its placeholder value unless the receipt carries
                            // a non-empty id.
                            if (googleReceipt.transactionID != null && googleReceipt.transactionID != string.Empty)
                            {
                                transactionId = googleReceipt.transactionID;
                            }

                            if (validPurchase)
                            {
                                purchasedItem = getByGoogleProductId(googleReceipt.productID);
                            }
                        }
                    }
                    // Apple entries are only checked for a known product id; there is no bundle or
                    // transaction-id check here, and testPurchase stays false.
                    if (Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                        AppleInAppPurchaseReceipt acceIOSReceipt = receipt as AppleInAppPurchaseReceipt;
                        if (acceIOSReceipt != null)
                        {
                            if (getByAppleProductId(acceIOSReceipt.productID) == null)
                            {
                                Debug.Log("product id not found: " + acceIOSReceipt.productID);
                                validPurchase = false;
                            }

                            if (acceIOSReceipt.transactionID != null && acceIOSReceipt.transactionID != string.Empty)
                            {
                                transactionId = acceIOSReceipt.transactionID;
                            }

                            if (validPurchase)
                            {
                                purchasedItem = getByAppleProductId(acceIOSReceipt.productID);
                            }
                        }
                    }


                    // purchasedItem is set only after every check passed, so this branch is the
                    // one place where rewards are granted.
                    if (purchasedItem != null)
                    {
                        ret = true;
                        storeProduct = GetStoreProduct(purchasedItem);

                        if (_track)
                        {
                            // The store's decimal localized price is narrowed to float for
                            // tracking, together with the store's currency code.
                            TrackingUtility.TrackPurchase(purchasedItem.Id, testPurchase, storeProduct.metadata.isoCurrencyCode, (float)storeProduct.metadata.localizedPrice, transactionId);
                        }
                        // The pack is credited before statistics, listeners and promotions are
                        // updated, so all of them already see the new purchase; the promotion
                        // recheck lets conditions that depend on purchases start or stop
                        // promotions.
                        applyPremiumShopItem(purchasedItem);
                        ShopStatistics.Instance.MarkPremiumPurchase(purchasedItem.Id);

                        if (PurchaseSucceeded != null)
                        {
                            PurchaseSucceeded(purchasedItem);
                        }

                        PromotionManager.Instance.CheckActivePromotion();

                    }
                    else
                    {
                        // Any entry that did not resolve to a config is reported as
                        // SignatureInvalid, whatever the check was that failed.
                        if (PurchaseFailed != null)
                        {
                            PurchaseFailed(PurchaseFailureReason.SignatureInvalid);
                        }
                    }
                }
            }

            // Saved on every call, including calls where nothing was granted.
            WalletManager.Instance.SaveState();

            return ret;
        }

        /// <summary>
        /// Credits one pack: crystals as diamonds, then MedKit and MissileStorm entries from Items,
        /// then dark matter if the pack includes it. Other item types are skipped, and each Amount
        /// is truncated to an int before it is added.
        /// </summary>
        private void applyPremiumShopItem(PremiumShopItemConfig _shopEntry)
        {
            // crystals
            WalletManager.Instance.AddDiamonds(_shopEntry.Crystals, true);
            for (int i = 0; i < _shopEntry.Items.Count; i++)
            {
                ItemListEntry item = _shopEntry.Items[i];
                if (item.Type == aldetor.items.ItemType.MedKit)
                {
                    WalletManager.Instance.AddMedKit((int)item.Amount, true);
                }
                if (item.Type == aldetor.items.ItemType.MissileStorm)
                {
                    WalletManager.Instance.AddMissileStorm((int)item.Amount, true);
                }

            }
            if (_shopEntry.DarkMatterPackage)
            {
                // The wallet computes the dark matter amount from the pack's factor, so the same
                // pack can grant different amounts at different times.
                double darkMatter = WalletManager.Instance.GetDarkMatterPackageAmount(_shopEntry.DarkMatterFactor);
                WalletManager.Instance.AddDarkMatter(darkMatter, true);
            }


            // Recorded after all the rewards are added, so the wallet's purchase record follows
            // the credited contents.
            WalletManager.Instance.MarkPremiumPurchase(_shopEntry);

        }

        /// <summary>
        /// Always answers Complete, even when validation granted nothing, so the store treats the
        /// transaction as finished either way.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            Debug.Log("Process purchase");

            ValidatePurchaseByReceipt(e.purchasedProduct.receipt, true, true);
            return PurchaseProcessingResult.Complete;
        }

        /// <summary>
        /// Passes the store's failure reason straight on to PurchaseFailed listeners.
        /// </summary>
        public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            Debug.Log("purchase failed! " + p);

            if (PurchaseFailed != null)
            {
                PurchaseFailed(p);
            }
        }

        /// <summary>
        /// Runs once the store is ready; keeping the controller is what makes IsInitialized true
        /// before StoreInitialized listeners run.
        /// </summary>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            storeController = controller;
            extensionProvider = extensions;

            if (StoreInitialized != null)
            {
                StoreInitialized();
            }
        }

        /// <summary>
        /// Returns null when the store is not initialized yet or has no product with this config's
        /// Id.
        /// </summary>
        public Product GetStoreProduct(PremiumShopItemConfig _premiumShopEntry)
        {
            if (storeController != null && storeController.products != null)
            {
                var localProduct = storeController.products.WithID(_premiumShopEntry.Id);
                if (localProduct != null)
                {
                    return localProduct;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches by the shared config Id, the same key under which the constructor registered
        /// each product.
        /// </summary>
        public PremiumShopItemConfig GetPremiumShopItemById(string _pid)
        {
            for (int i = 0; i < shopItems.Length; i++)
            {
                if (shopItems[i].Id == _pid)
                {
                    return shopItems[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Used by the Android branch of receipt validation to turn a Google product id back into
        /// its config.
        /// </summary>
        private PremiumShopItemConfig getByGoogleProductId(string _googleId)
        {
            for (int i = 0; i < shopItems.Length; i++)
            {
                if (shopItems[i].GooleId == _googleId)
                {
                    return shopItems[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Used by the iOS branch of receipt validation to turn an Apple product id back into its
        /// config.
        /// </summary>
        private PremiumShopItemConfig getByAppleProductId(string _appleId)
        {
            for (int i = 0; i < shopItems.Length; i++)
            {
                if (shopItems[i].AppleId == _appleId)
                {
                    return shopItems[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Starts a store purchase for the pack; nothing happens if the store knows no product with
        /// this Id. The result comes back later through ProcessPurchase or OnPurchaseFailed, not as
        /// a return value.
        /// </summary>
        public void Purchase(PremiumShopItemConfig _premiumShopEntry)
        {
            var product = storeController.products.WithID(_premiumShopEntry.Id);
            if (product != null)
            {
                // The second argument is a fixed payload string passed to the store along with the
                // purchase.
                storeController.InitiatePurchase(product, "blubber");
            }
        }

    }
}
