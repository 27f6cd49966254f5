using System;

namespace aldetor.savegame
{
	/// <summary>
	/// Enumeration for kinds of savegame attributes.
	/// </summary>
	public enum SaveGameAspect
	{
		/// <summary>
		/// Version of the save game.
		/// </summary>
		Version,

		/// <summary>
		/// All wallet data
		/// </summary>
		Currencies,

		/// <summary>
		/// Values are implicit, so inserting a member shifts every later one.
		/// </summary>
		Ship,
		
		Tutorial,
		
		Settings
	}
}
