using System;

namespace aldetor.savegame {
	/// <summary>
	/// Parent to the content of every SaveGame in new format v3 (Userservice Update).
	/// Every savegame is saved in a V3 container. 
	/// The Container a enclosing class that holds additional information about the savegame,
	/// like time when game was saved and total game time. This information can be used,
	/// e.g. for savegame migration
	/// </summary>
	[Serializable]
	public class SaveGameV3Container {
		/// <summary>
		/// The versioned payload. Play time and timestamp are kept beside it, not in it.
		/// </summary>
		public SaveGameDataV3 Data;
		
		public long PlayTime;
		
		public DateTime Timestamp;
		
		public string Hash;
	}
}
