/*
 * Contract for targets that take typed damage with crit and reduction flags and can check
 * lethality beforehand.
 */
namespace aldetor
{
	public interface IDamageable
	{
		void AddDamage( double _damage, WeaponType _weaponType, bool _reduceFutureDamage, bool _isCrit );
		bool IsLethalDamage( double _damage );
	}
}
