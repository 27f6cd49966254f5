namespace aldetor
{
	/// <summary>
	/// Category of an ability.
	/// </summary>
	public enum AbilityCategory
	{
		/// <summary>
		/// Other is 0, the default, and Shield is the only specific category.
		/// </summary>
		Other,
		Shield
	}
}
