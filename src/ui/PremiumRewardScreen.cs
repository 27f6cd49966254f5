/*
 * Runs a reward reveal: an intro effect, then one pooled effect per reward type the config holds,
 * then extra transactions and the end callback. Show takes the intro prefab chosen by Config.Intro
 * from the pool, parents it under Content and starts it. When the intro reaches Loop,
 * triggerNextReward walks AnimOrder from idx, skips types with no entry, and starts the effect
 * built by GetEffect. Each effect's Ended state releases it to the pool and moves on to the next.
 * At Done the other transactions run and the intro fades out; its Ended state releases it and
 * calls EndedCallback. A click, the back button, or a five-second timer for BossDefeated fades the
 * current reward out of its loop.
 */
using aldetor.items;
using aldetor.config;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class PremiumRewardScreen : IScreen, IPoolingAware
    {
        public enum IntroType
        {
            Purchase,
            DailyRaffle,
            BossDefeated,
        }

        /// <summary>
        /// Member order is the display order, because triggerNextReward casts idx to this enum.
        /// Crystals (0) plays first and Credits (6) last, and Done (7) ends the walk. Reordering
        /// members changes the sequence.
        /// </summary>
        public enum AnimOrder
        {
            Crystals,
            DarkMatter,
            MissileStorm,
            ReapirKit,
            Ability,
            ShipPart,
            Credits,
            Done,
        }

        /// <summary>
        /// Each Set method records one reward type. setData uses Dictionary.Add, so setting the
        /// same type twice throws an ArgumentException.
        /// </summary>
        public class Config
        {
            public Action EndedCallback;
            public IntroType Intro = IntroType.Purchase;

            private Dictionary<AnimOrder, double> Amounts = new Dictionary<AnimOrder, double>();
            private Dictionary<AnimOrder, Action> Transactions = new Dictionary<AnimOrder, Action>();
            private Dictionary<AnimOrder, object> ExtraData = new Dictionary<AnimOrder, object>();
            /// <summary>
            /// Actions not tied to a reward effect. They run in list order only after the last
            /// reward effect has ended.
            /// </summary>
            private List<Action> otherTransactions = new List<Action>();

            /// <summary>
            /// All three dictionaries get an entry together, so a type that HasType reports has an
            /// amount, a transaction and an extra (possibly null).
            /// </summary>
            private void setData(AnimOrder _order, double _amount, object _extra, Action _transaction)
            {
                Amounts.Add(_order, _amount);
                Transactions.Add(_order, _transaction);
                ExtraData.Add(_order, _extra);
            }

            public void SetCrystals(double _amount, Action _transaction)
            {
                setData(AnimOrder.Crystals, _amount, null, _transaction);
            }

            public void SetCredits(double _amount, Action _transaction)
            {
                setData(AnimOrder.Credits, _amount, null, _transaction);
            }

            public void SetDarkMatter(double _amount, Action _transaction)
            {
                setData(AnimOrder.DarkMatter, _amount, null, _transaction);
            }

            public void SetMissileStorms(double _amount, Action _transaction)
            {
                setData(AnimOrder.MissileStorm, _amount, null, _transaction);
            }

            public void SetReapirKits(double _amount, Action _transaction)
            {
                setData(AnimOrder.ReapirKit, _amount, null, _transaction);
            }

            public void SetAbility(PlayerShipAbilityConfig _ability, Action _transaction)
            {
                // Abilities and ship parts record an amount of 1; the object they carry goes into
                // ExtraData for GetExtra.
                setData(AnimOrder.Ability, 1d, _ability, _transaction);
            }

            public void SetShipPart(ShipPartConfig _part, Action _transaction)
            {
                setData(AnimOrder.ShipPart, 1d, _part, _transaction);
            }

            public void AddTransaction(Action _transaction)
            {
                otherTransactions.Add(_transaction);
            }

            /// <summary>
            /// triggerNextReward uses this to choose which effects play. A type set with amount 0
            /// still counts as present and still plays.
            /// </summary>
            public bool HasType(AnimOrder _order)
            {
                return Amounts.ContainsKey(_order);
            }

            public double GetAmount(AnimOrder _order)
            {
                if (Amounts.ContainsKey(_order))
                {
                    return Amounts[_order];
                }
                return 0d;
            }

            public T GetExtra<T>(AnimOrder _order) where T : class
            {
                if (ExtraData.ContainsKey(_order))
                {
                    return ExtraData[_order] as T;
                }
                return null;
            }

            public Action GetTransaction(AnimOrder _order)
            {
                if (Transactions.ContainsKey(_order))
                {
                    return Transactions[_order];
                }
                // Types never set yield a do-nothing action instead of null, so the effect setters
                // get something they can call.
                return () => { };
            }

            public List<Action> GetOtherTransactions()
            {
                // Returns the config's own list, so actions added later through AddTransaction
                // still appear in it.
                return otherTransactions;
            }
        }

        public Button ClickCatcher;

        [Header("Intro")]
        public Prefetchable PurchaseSucceeded;
        public Prefetchable DailyRaffle;
        public Prefetchable BossDefeated;

        [Header("Rewards")]
        public Prefetchable Crystals;
        public Prefetchable Credits;
        public Prefetchable DarkMatter;
        public Prefetchable MissileStorm;
        public Prefetchable RepairKit;
        public Prefetchable Ability;
        public Prefetchable ShipPart;

        /// <summary>
        /// Parent of the intro and every reward effect; each is placed at its local origin.
        /// </summary>
        public Transform Content;

        /// <summary>
        /// The intro effect, held from Show until its Ended state. triggerNextReward fades it out
        /// once the rewards are used up.
        /// </summary>
        private PurchaseSucceededFX purchaseSucceededFx;

        // will be set from the outside
        private Config config;

        // index of the next reward to show
        private int idx;
        /// <summary>
        /// Counts up only while the current reward is in Loop and is reset when each reward starts,
        /// so fade-in time doesn't count toward the five-second limit.
        /// </summary>
        private float elapsedTime;
        /// <summary>
        /// The reward effect now playing, or null between effects. The click and timer handlers act
        /// only while it is in Loop.
        /// </summary>
        private LoopingFX currentFx;

        public void onObjectReleased(GameObject _releasedObject)
        {
            ClickCatcher.onClick.RemoveAllListeners();
            // The back button handler is also removed in OnDestroy, so an object destroyed without
            // being released doesn't leave it registered.
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        void OnDestroy()
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        public void Reset()
        {
            idx = 0;
            // Routes the back button to the same handler as a click while the screen is in use.
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
        }

        void onBackButton()
        {
            onClickCatcher();
        }

        public override void Init(ScreenController _screenController, object _data)
        {
            config = _data as Config;
        }

        public override void Show(bool _firstTime)
        {
            ClickCatcher.onClick.AddListener(onClickCatcher);

            // Without a Config payload, the purchase intro is used.
            IntroType intro = config != null ? config.Intro : IntroType.Purchase;

            GameObject introObject;
            if (intro == IntroType.DailyRaffle)
            {
                introObject = PooledObjectManager.Instance.GetObject(DailyRaffle);
            }
            else if (intro == IntroType.BossDefeated)
            {
                introObject = PooledObjectManager.Instance.GetObject(BossDefeated);
            }
            else
            {
                introObject = PooledObjectManager.Instance.GetObject(PurchaseSucceeded);
            }

            purchaseSucceededFx = introObject.GetComponent<PurchaseSucceededFX>();
            purchaseSucceededFx.transform.SetParent(null, false);
            // Parented to Content with worldPositionStays false and then zeroed, so the effect
            // sits at Content's origin wherever the pool held it.
            purchaseSucceededFx.transform.SetParent(Content, false);
            purchaseSucceededFx.transform.localPosition = Vector3.zero;
            // This handler starts the reward chain when the intro reaches Loop and finishes the
            // screen when it reaches Ended.
            purchaseSucceededFx.StateChanged += purchaseSucceededFxStateChanged;
            purchaseSucceededFx.StartFx();
        }

        void onClickCatcher()
        {
            // Clicks during fade-in or fade-out are ignored, so a reward can't be cut short before
            // it loops.
            if (currentFx != null && currentFx.State == LoopingFXState.Loop)
            {
                currentFx.TriggerFadeOut();
            }
        }

        void Update()
        {
            // Boss-defeated rewards advance on their own. For example, a reward that reaches Loop
            // fades out on the first frame after more than 5 seconds have built up in Loop.
            if (config != null && config.Intro == IntroType.BossDefeated && currentFx != null && currentFx.State == LoopingFXState.Loop)
            {
                elapsedTime += Time.deltaTime;
                if (elapsedTime > 5f)
                {
                    currentFx.TriggerFadeOut();
                }
            }
        }

        /// <summary>
        /// Builds a pooled effect for the index, passing it the config's amount or extra object and
        /// its transaction. Done and values outside the enum fall through the switch and return
        /// null.
        /// </summary>
        private LoopingFX GetEffect(int _idx)
        {
            LoopingFX effect = null;

            switch ((AnimOrder)_idx)
            {
                case AnimOrder.Crystals:
                {
                    BossRewardCrystalsFX fx = PooledObjectManager.Instance.GetObject(Crystals).GetComponent<BossRewardCrystalsFX>();
                    if (config != null)
                    {
                        fx.SetCrystals(config.GetAmount(AnimOrder.Crystals), config.GetTransaction(AnimOrder.Crystals));
                    }
                    effect = fx;
                    break;
                }
                case AnimOrder.Credits:
                {
                    BossRewardCreditsFX fx = PooledObjectManager.Instance.GetObject(Credits).GetComponent<BossRewardCreditsFX>();
                    if (config != null)
                    {
                        fx.SetCredits(config.GetAmount(AnimOrder.Credits), config.GetTransaction(AnimOrder.Credits));
                    }
                    effect = fx;
                    break;
                }
                case AnimOrder.DarkMatter:
                {
                    BossRewardDarkMatterFX fx = PooledObjectManager.Instance.GetObject(DarkMatter).GetComponent<BossRewardDarkMatterFX>();
                    if (config != null)
                    {
                        fx.SetDarkMatter(config.GetAmount(AnimOrder.DarkMatter), config.GetTransaction(AnimOrder.DarkMatter));
                    }
                    effect = fx;
                    break;
                }
                case AnimOrder.MissileStorm:
                {
                    BossRewardMissileStormFX fx = PooledObjectManager.Instance.GetObject(MissileStorm).GetComponent<BossRewardMissileStormFX>();
                    if (config != null)
                    {
                        // Missile storms and repair kits also pass the item config that
                        // ItemManager looks up by item type.
                        fx.SetItem(ItemManager.Instance.GetConfigByType(ItemType.MissileStorm), config.GetAmount(AnimOrder.MissileStorm), config.GetTransaction(AnimOrder.MissileStorm));
                    }
                    effect = fx;
                    break;
                }
                case AnimOrder.ReapirKit:
                {
                    BossRewardMedKitFX fx = PooledObjectManager.Instance.GetObject(RepairKit).GetComponent<BossRewardMedKitFX>();
                    if (config != null)
                    {
                        fx.SetItem(ItemManager.Instance.GetConfigByType(ItemType.MedKit), config.GetAmount(AnimOrder.ReapirKit), config.GetTransaction(AnimOrder.ReapirKit));
                    }
                    effect = fx;
                    break;
                }
                case AnimOrder.Ability:
                {
                    BossRewardUnlockAbilityFX fx = PooledObjectManager.Instance.GetObject(Ability).GetComponent<BossRewardUnlockAbilityFX>();
                    if (config != null)
                    {
                        fx.SetAbility(config.GetExtra<PlayerShipAbilityConfig>(AnimOrder.Ability), config.GetTransaction(AnimOrder.Ability));
                    }
                    effect = fx;
                    break;
                }
                case AnimOrder.ShipPart:
                {
                    BossRewardShipPartFX fx = PooledObjectManager.Instance.GetObject(ShipPart).GetComponent<BossRewardShipPartFX>();
                    if (config != null)
                    {
                        fx.SetShipPart(config.GetExtra<ShipPartConfig>(AnimOrder.ShipPart), config.GetTransaction(AnimOrder.ShipPart));
                    }
                    effect = fx;
                    break;
                }
            }

            if (effect != null)
            {
                // Same placement as the intro: under Content at its local origin.
                effect.transform.SetParent(null, false);
                effect.transform.SetParent(Content, false);
                effect.transform.localPosition = Vector3.zero;
            }

            return effect;
        }

        private void triggerNextReward()
        {
            // Skips the types the config has no entry for; without a Config payload every type is
            // skipped.
            while (idx != (int)AnimOrder.Done && (config == null || !config.HasType((AnimOrder)idx)))
            {
                idx++;
            }

            // For example, with only Crystals and Credits set, the first call plays Crystals and
            // leaves idx at 1. The second call skips 1 to 5, plays Credits and leaves idx at 7
            // (Done). The third call runs the other transactions.
            if (idx != (int)AnimOrder.Done)
            {
                LoopingFX effect = GetEffect(idx);
                effect.StateChanged += onFxStateChanged;
                currentFx = effect;
                elapsedTime = 0f;
                effect.StartFx();
                // Advanced after starting the effect, so the next call resumes with the following
                // type.
                idx++;
            }
            else
            {
                // Without a config there are no extra transactions to run.
                List<Action> transactions = config != null ? config.GetOtherTransactions() : new List<Action>();
                for (int i = 0; i < transactions.Count; i++)
                {
                    transactions[i]();
                }
                // The intro's fade-out leads to its Ended notification, which releases it and
                // fires EndedCallback.
                purchaseSucceededFx.TriggerFadeOut();
            }
        }

        private void onFxStateChanged(LoopingFXState _loopingFxState)
        {
            if (_loopingFxState == LoopingFXState.Ended)
            {
                // Unsubscribes before the release, so the pooled object, when reused elsewhere, no
                // longer calls back into this screen.
                currentFx.StateChanged -= onFxStateChanged;
                PooledObjectManager.Instance.ReleaseObject(currentFx.gameObject);
                currentFx = null;
                triggerNextReward();
            }
        }

        private void purchaseSucceededFxStateChanged(LoopingFXState _fxState)
        {
            if (_fxState == LoopingFXState.Loop)
            {
                // The intro reaching Loop starts the first reward.
                triggerNextReward();
            }

            if (_fxState == LoopingFXState.Ended)
            {
                purchaseSucceededFx.StateChanged -= purchaseSucceededFxStateChanged;
                PooledObjectManager.Instance.ReleaseObject(purchaseSucceededFx.gameObject);
                purchaseSucceededFx = null;

                if (config != null && config.EndedCallback != null)
                {
                    config.EndedCallback();
                }
            }
        }

        /// <summary>
        /// Screen fades complete at once; the visible sequence comes from the pooled effects.
        /// </summary>
        public override void FadeIn(Action _callback)
        {
            _callback();
        }

        public override void FadeOut(Action _callback)
        {
            _callback();
        }

        public override SerializableData Serialize()
        {
            return new SerializableData(1);
        }

        public override void Deserialize(SerializableData _data)
        {
        }
    }
}
