/*
 * Lists ship abilities, each name prefixed by its family: bomb, laser or shield.
 */
namespace aldetor
{
	public enum ShipAbilityType
	{
		Bomb_Bomb,
		Laser_IonStorm,
		Shield_Absorb,
		
		Bomb_Burst,
		Bomb_Seeker,
		Bomb_Shredder,
		Laser_Beam,
		Laser_Gatling,
		Laser_Collateral,
		Shield_Deflect,
		Shield_Fast,
		Shield_Decoy,
		Laser_Drones
	}
}
