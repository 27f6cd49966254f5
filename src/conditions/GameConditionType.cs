namespace aldetor.conditions
{
	/// <summary>
	/// Type of condition. When adding a new type, don't forget to also add a new mapping in
	/// <see cref="GameCondition.ConditionClassMapping"/>.
	/// </summary>
	public enum GameConditionType
	{
		/// <summary>
		/// Explicit values start at 1, so a default 0 matches no member.
		/// </summary>
		Tutorial = 1,
		Sector = 2,
		Wallet = 3,
		Objective = 4,
		Ship = 5,
		InstantBoost = 6,
		ABGroup = 7,
		Ability = 8,
		Enemy = 9,
		Variable = 10,
		Promotion = 11
	}
}
