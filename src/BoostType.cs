/*
 * Lists boost kinds with explicit numbers, leaving 2, 8 to 12 and 15 unused.
 */
namespace aldetor
{
	public enum BoostType
	{
		WeaponDamageInc, MissileDamageInc, MachineGunDamageInc = 3, AbilityValueInc, HullInc, CritChanceInc, CritDamageInc, 
		DarkMatterDropInc = 13, CreditsDropInc, MachineGunSpeedInc = 16
	}

}
