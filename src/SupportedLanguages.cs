namespace aldetor
{
	/// <summary>
	/// International language codes.
	/// </summary>
	public enum SupportedLanguages
	{
		/// <summary>
		/// Only two codes are listed, and EN is value 0, the default.
		/// </summary>
		EN,
		DE
	}
}
