/*
 * Loads every ShipPartConfig, ShipColorStyleConfig and ShipPartModifierDescriptionConfig asset
 * under Resources/Config once, in the private constructor run by the first Instance access, and
 * answers lookups from those lists by id, type, style or modifier type. Lookups walk the lists in
 * order and return the first match or null, so with duplicate ids or styles the earlier entry
 * wins; for parts that is the one with the lower Order.
 */
using System.Collections.Generic;
using System.Linq;
using aldetor.config;
using aldetor.util;
using UnityEngine;

namespace aldetor
{
    /// <summary>
    /// Lazily created singleton holding the ship part, colour style and modifier description
    /// configs from the Resources folder Config. Parts are kept sorted by their Order.
    /// </summary>
    public class ShipPartManager
    {
        private static ShipPartManager instance;

        private readonly List<ShipPartConfig> parts;
        private readonly List<ShipColorStyleConfig> colors;
        private readonly List<ShipPartModifierDescriptionConfig> descriptions;

        private ShipPartManager()
        {
            // OrderBy is stable, so parts with equal Order keep the order LoadAll returned them
            // in; GetByType and GetDefaultPartId inherit this order.
            parts = Resources.LoadAll<ShipPartConfig>("Config").OrderBy(_part => _part.Order).ToList();
            colors = new List<ShipColorStyleConfig>(Resources.LoadAll<ShipColorStyleConfig>("Config"));
            descriptions = new List<ShipPartModifierDescriptionConfig>(Resources.LoadAll<ShipPartModifierDescriptionConfig>("Config"));
        }

        public static ShipPartManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ShipPartManager();
                }
                return instance;
            }
        }

        public ShipPartConfig GetById(string _id)
        {
            for (int i = 0; i < parts.Count; i++)
            {
                if (parts[i].Id == _id)
                {
                    return parts[i];
                }
            }
            return null;
        }

        public List<ShipPartConfig> GetByType(ShipPartType _type)
        {
            // A new list on each call, in Order sequence; a type with no parts gives an empty
            // list, not null.
            return parts.Where(_part => _part.Type == _type).ToList();
        }

        /// <summary>
        /// Null when the type has no part marked IsDefault.
        /// </summary>
        public string GetDefaultPartId(ShipPartType _type)
        {
            for (int i = 0; i < parts.Count; i++)
            {
                if (parts[i].Type == _type && parts[i].IsDefault)
                {
                    return parts[i].Id;
                }
            }
            return null;
        }

        public Prefetchable GetPrefetchable(string _partId)
        {
            ShipPartConfig part = GetById(_partId);
            // An unknown id gives null instead of throwing, so callers must check the result.
            return part != null ? part.Prefab : null;
        }

        public List<ShipColorStyleConfig> GetColors()
        {
            // Returns the stored list itself, so a caller that changes it also changes what
            // GetByStyle searches.
            return colors;
        }

        public ShipColorStyleConfig GetByStyle(ShipColorStyle _style)
        {
            for (int i = 0; i < colors.Count; i++)
            {
                if (colors[i].Style == _style)
                {
                    return colors[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Fills ##1## of the type's localized description with the amount (times 100 for percent
        /// types); a tier not yet unlocked is greyed out.
        /// </summary>
        public string GetModifierDescription(ShipPartModifier _modifier, bool _unlocked)
        {
            // Only the first description config with a matching type is used.
            ShipPartModifierDescriptionConfig desc = descriptions.Find(_description => _description.Type == _modifier.Type);
            if (desc == null)
            {
                return string.Empty;
            }
            // Example: a percent type with Amount 0.15 shows as 15 and a flat type with Amount 3
            // stays 3, then GameUtil.DoubleToFormatedString formats the number.
            double amount = desc.IsPercent ? _modifier.Amount * 100.0 : _modifier.Amount;
            string text = desc.Description.LocalizedText.Replace("##1##", GameUtil.DoubleToFormatedString(amount, false));
            return _unlocked ? text : "<color=#808080>" + text + "</color>";
        }
    }
}
