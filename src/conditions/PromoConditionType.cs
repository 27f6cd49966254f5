using System;

namespace aldetor.conditions
{
	/// <summary>
	/// Type of campagin condition. When adding a new type, don't forget to also add a new mapping in
	/// <see cref="GameCondition.ConditionClassMapping"/>.
	/// </summary>
	public enum PromoConditionType
	{
		/// <summary>
		/// Values start at 0, unlike GameConditionType, which starts at 1.
		/// </summary>
		PromoCount,
		SecondsSinceLastPromotion
	}
	
}
