/*
 * Lists damage sources passed to IDamageable.AddDamage, with None as the zero default.
 */
namespace aldetor
{
	public enum WeaponType
	{
		None,
		Projectile,
		Laser,
		Bomb,
		SelfDestruct
	}
}
