namespace aldetor.savegame
{
	/// <summary>
	/// Abstraction for components instance that store game relevant data. General design:
	/// Clear separation of volatile data visible by the rest of the game and non-volatile data
	/// persisted in this instance. To save memory, the second instance can be disabled unless its
	/// all you're currently doing.
	/// </summary>
	public interface ISaveGameDataManager
	{
		/// <summary>
		/// Returns true if this instance supports spontaneous refreshing of the data from the persistent store.
		/// </summary>
		bool supportsRefresh();
	
		/// <summary>
		/// Refresh this instance with fresh data from the persistent store.
		/// </summary>
		void RefreshData();
		
		/// <summary>
		/// Save all relevant data to persistent store.
		/// </summary>
		void SaveData();
	}
}
