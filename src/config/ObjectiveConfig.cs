/*
 * Describes one objective: its type, conditions, a target stored in Values, a diamond amount and
 * display data. GetCurrentValue reads live progress from GameProgressManager or ShipManager.
 * GetNeededValue turns Values into a target, either directly or through ProgressUtil, and rounds
 * the result with GameUtil.DoubleRoundToGoodNumber.
 */
using UnityEngine;
using aldetor.conditions;

namespace aldetor.config
{
    [CreateAssetMenu(menuName = "AldeTor/Objective")]
    public class ObjectiveConfig : ScriptableObject, HasUUID
    {
        /// <summary>
        /// Explicit numbers pin the serialized integers, so reordering the members keeps the types
        /// of existing assets.
        /// </summary>
        public enum ObjectiveType
        {
            DefeatEnemies = 0,
            DefeatBosses = 1,
            CompleteSectors = 2,
            UpgradeShiled = 3,
            UseScreenBomb = 4,
            UpgradeMissile = 5,
            UpgradeMachinegun = 6,
            UpgradeAbility = 7,
            CollectCredits = 8,
            UseBurst = 9,
            UseGatling = 10,
            UseLaserBeam = 11,
            UseIonStorm = 12,
            UseAbsorb = 13,
            UseDeflect = 14,
        }

        [UUID]
        public string Id;
        public ObjectiveType Type;
        public GameConditionList Conditions;

        public bool IsIncremental;
        public bool FixedValue;
        public double Values;
        public double Diamonds;
        public Sprite Image;

        public LocalizableTextProperty Description;

        /// <summary>
        /// Only CompleteSectors and four upgrade types have a live value. UpgradeShiled reads the
        /// Hull level. Every other type, including DefeatEnemies and the Use types, returns 0.0.
        /// </summary>
        public double GetCurrentValue()
        {
            if(Type == ObjectiveType.CompleteSectors)
            {
                return GameProgressManager.Instance.CurrentSector;
            }
            else if(Type == ObjectiveType.UpgradeAbility)
            {
                return ShipManager.Instance.GetLevel(ShipPropertyType.Abilities);
            }
            else if(Type == ObjectiveType.UpgradeShiled)
            {
                return ShipManager.Instance.GetLevel(ShipPropertyType.Hull);
            }
            else if(Type == ObjectiveType.UpgradeMissile)
            {
                return ShipManager.Instance.GetLevel(ShipPropertyType.Missile);
            }
            else if(Type == ObjectiveType.UpgradeMachinegun)
            {
                return ShipManager.Instance.GetLevel(ShipPropertyType.MachineGun);
            }
            return 0.0;
        }
       
        public double GetNeededValue() {
            // A fixed target is returned as stored, without rounding.
            if (FixedValue) {
                return Values;
            }

            double neededValue = 0;

            if (Type == ObjectiveType.CompleteSectors){
                // Values is multiplied by 60 before each ProgressUtil call. Example: Values 2
                // passes 120.
                neededValue = ProgressUtil.GetSectorProgression(Values*60.0);
            }
            if (Type == ObjectiveType.DefeatBosses){
				// DefeatBosses takes two steps: it first converts Values into a sector
				// progression, then counts the bosses from that sector on.
				double bossStartSector = ProgressUtil.GetSectorProgression(Values*60.0);
				neededValue = ProgressUtil.GetBossesInNextSectors(bossStartSector);
            }
            if (Type == ObjectiveType.DefeatEnemies){
                neededValue = ProgressUtil.GetEnemyProgression(Values*60.0);
            }
            if (Type == ObjectiveType.UpgradeAbility){
                neededValue = ProgressUtil.GetUpgradeProgression(Values*60.0, ShipPropertyType.Abilities);
            }
            if (Type == ObjectiveType.UpgradeShiled){
				neededValue = ProgressUtil.GetUpgradeProgression (Values * 60.0, ShipPropertyType.Hull);
            }
            if (Type == ObjectiveType.UpgradeMachinegun){
				neededValue = ProgressUtil.GetUpgradeProgression (Values * 60.0, ShipPropertyType.MachineGun);
            }
            if (Type == ObjectiveType.UpgradeMissile){
                neededValue = ProgressUtil.GetUpgradeProgression(Values*60.0, ShipPropertyType.Missile);
            }        
			// Types with no branch above leave neededValue at 0 before rounding.
			return util.GameUtil.DoubleRoundToGoodNumber(neededValue);
        }

        public string GetUUID(){
            return Id;
        }
    }
}
