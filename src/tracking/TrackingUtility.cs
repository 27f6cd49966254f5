namespace aldetor.tracking
{
    using System;
    using System.Collections.Generic;

    using ui;

    /// <summary>
    /// Tracking utility.
    /// 
    /// Just a series of static methods to hide the <see cref="aldetor.FacebookManager"/> and
    /// <see cref="aldetor.tracking.TrackingManager"/>'s TrackEvent<T>(String, T) interfaces.
    /// </summary>
    public class TrackingUtility
    {
        /// <summary>
        /// Tracks the ad popup view.
        /// </summary>
        /// <param name="_context">Context.</param>
        /// <param name="_dismissed">If set to <c>true</c> _dismissed.</param>
        /// <param name="_available">If set to <c>true</c> _available.</param>
        /// <param name="_successful">If set to <c>true</c> _successful.</param>
        /// <param name="_gemsPayed">If set to <c>true</c> _gems payed.</param>
        public static void TrackAdvertismentPopup(string _context, bool _dismissed, bool _available, bool _successful, bool _gemsPayed)
        {
            AdViewEvent data = new AdViewEvent();
            data.context = _context;
            data.dismissed = _dismissed;
            data.available = _available;
            data.successful = _successful;
            data.gemsPayed = _gemsPayed;
            // The local record is always written. Facebook is only told when the popup was not
            // dismissed.
            TrackingManager.Instance.TrackEvent<AdViewEvent>("adView", data);

            if(! _dismissed)
            {
                FacebookManager.Instance.TrackAdView(_context, _successful);
            }
        }

        /// <summary>
        /// Tracks the premium ascension.
        /// </summary>
        /// <param name="_sector">Sector.</param>
        /// <param name="_dimension">Dimension.</param>
        /// <param name="_type">Type.</param>
        public static void TrackPremiumAscension(int _sector, int _dimension, string _type)
        {
            PremiumAscensionEvent data = new PremiumAscensionEvent();
            data.dimension = _dimension;
            data.sector = _sector;
            data.type = _type;
            TrackingManager.Instance.TrackEvent<PremiumAscensionEvent>("premiumAscension", data);
            // These keys are the parameter names that Facebook receives for "premiumAscension".
            Dictionary<string, object> param = new Dictionary<string, object>
                                                    {
                                                        { "sector", _sector },
                                                        { "dimension", _dimension },
                                                        { "type", _type }
                                                    };
            FacebookManager.Instance.TrackEvent("premiumAscension", param);
        }

        /// <summary>
        /// Tracks the currency given.
        /// </summary>
        /// <param name="_context">Context.</param>
        /// <param name="_currency">Currency.</param>
        /// <param name="_amount">Amount.</param>
        public static void TrackCurrencyGiven(string _context, string _currency, float _amount)
        {
            CurrencyGivenEvent trackingEvent = new CurrencyGivenEvent();
            trackingEvent.context = _context;
            trackingEvent.currency = _currency;
            trackingEvent.amount = _amount;
            // Event names such as "cur_given" become the ev field of the stored line, so changing
            // one changes what the server receives.
            TrackingManager.Instance.TrackEvent<CurrencyGivenEvent>("cur_given", trackingEvent);
            FacebookManager.Instance.TrackCurrencyGiven(_context, _currency, _amount);
        }

        /// <summary>
        /// Tracks the currency spent.
        /// </summary>
        /// <param name="_context">Context.</param>
        /// <param name="_item">Item.</param>
        /// <param name="_currency">Currency.</param>
        /// <param name="_amount">Amount.</param>
        public static void TrackCurrencySpent(string _context, string _item, string _currency, float _amount)
        {
            CurrencySpentEvent data = new CurrencySpentEvent();
            data.context = _context;
            data.item = _item;
            data.currency = _currency;
            data.amount = _amount;
            TrackingManager.Instance.TrackEvent<CurrencySpentEvent>("cur_spent", data);
            FacebookManager.Instance.TrackCurrencySpent(_context, _item, _currency, _amount);
        }

        /// <summary>
        /// Tracks the purchase.
        /// </summary>
        /// <remarks>
        /// The sandbox parameter marks purchases that were made in sandbox mode.
        /// </remarks>
        /// <param name="_pid">Pid.</param>
        /// <param name="_isSandbox">If set to <c>true</c> _is sandbox.</param>
        /// <param name="_currency">Currency.</param>
        /// <param name="_amount">Amount.</param>
        /// <param name="_orderId">Order identifier.</param>
        public static void TrackPurchase(string _pid, bool _isSandbox, string _currency, float _amount, string _orderId)
        {
            PurchaseEvent data = new PurchaseEvent();
            data.pid = _pid;
            data.sandbox = _isSandbox;
            data.currency = _currency;
            data.amount = _amount;
            data.orderId = _orderId;
            TrackingManager.Instance.TrackEvent<PurchaseEvent>("purchase", data);
            // Facebook gets amount, currency, product and sandbox flag, but not the order ID. The
            // order ID is only recorded locally.
            FacebookManager.Instance.TrackPurchase(_amount, _currency, _pid, _isSandbox);
        }

        /// <summary>
        /// Tracks the shopping.
        /// </summary>
        /// <param name="_context">Context.</param>
        /// <param name="_wasPurchase">If set to <c>true</c> _was purchase.</param>
        /// <param name="_wasPremium">If set to <c>true</c> _was premium.</param>
        /// <param name="_items">Items.</param>
        public static void TrackShop(string _context, bool _wasPurchase, bool _wasPremium, List<string> _items)
        {
            ShopEvent data = new ShopEvent();
            data.sector = GameProgressManager.Instance.CurrentSector;
            // The dimension field is filled from the ascension count.
            data.dimension = GameProgressManager.Instance.Ascensions;
            data.context = _context;
            data.purchased = _wasPurchase;
            data.premium = _wasPremium;
            // The caller's list reference is stored. TrackEvent serializes it at once, so clearing
            // the list afterwards does not alter the written line.
            data.items = _items;
            // Shop events are recorded only locally and are not sent to Facebook.
            TrackingManager.Instance.TrackEvent<ShopEvent>("shop", data);
        }

        /// <summary>
        /// Tracks the install.
        /// </summary>
        public static void TrackInstall()
        {
            InstallEvent data = new InstallEvent();
            // Install is recorded only locally, with an empty payload.
            TrackingManager.Instance.TrackEvent<InstallEvent>("install", data);
        }

        /// <summary>
        /// Tracks the rating.
        /// </summary>
        /// <param name="_result">Result.</param>
        /// <param name="_count">Count.</param>
        public static void TrackRating(RatingPopupScreen.RatingResult _result, int _count)
        {
            RatingEvent data = new RatingEvent();
            // The enum member name is stored, so renaming a RatingResult member changes the
            // recorded values.
            data.rating = _result.ToString();
            data.count = _count;
            TrackingManager.Instance.TrackEvent<RatingEvent>("rating", data);
            FacebookManager.Instance.TrackRating(_result, _count);
        }

        /// <summary>
        /// Tracks the beta upgrade.
        /// </summary>
        /// <param name="_succeed">If set to <c>true</c> _succeed.</param>
        public static void TrackBetaUpgrade(bool _succeed)
        {
            BetaUpgradeEvent data = new BetaUpgradeEvent();
            data.succeed = _succeed;
            TrackingManager.Instance.TrackEvent<BetaUpgradeEvent>("betaUpgrade", data);
            FacebookManager.Instance.TrackBetaUpgrade(_succeed);
        }

        /// <summary>
        /// Tracks the daily reward.
        /// </summary>
        /// <param name="_day">Day.</param>
        /// <param name="_type">Type.</param>
        /// <param name="_amount">Amount.</param>
        public static void TrackDailyReward(int _day, string _type, double _amount)
        {
            DailyRaffleEvent data = new DailyRaffleEvent();
            data.day = _day;
            data.type = _type;
            data.amount = _amount;
            TrackingManager.Instance.TrackEvent<DailyRaffleEvent>("dailyRaffle", data);
            // Only the day is forwarded to Facebook. The type and amount are recorded only
            // locally.
            FacebookManager.Instance.TrackDailyRaffle(_day);
        }
    }
}
