using System;
using System.Collections.Generic;

namespace aldetor.savegame {
	/// <summary>
	/// ISaveGameData is deprecated. New Implementations should inherit from ISaveGameDataV2.
	/// </summary>
	[Serializable]
	public abstract class ISaveGameData {
		/// <summary>
		/// Private and set only through SetSaveGameTimestamp.
		/// </summary>
		private DateTime saveGameTimestamp;
		
		public abstract int Version { get; }
		
		public void SetSaveGameTimestamp(DateTime _timestamp){
			this.saveGameTimestamp = _timestamp;
		}
		public DateTime GetSaveGameTimestamp(){
			return saveGameTimestamp;
		}
	}
	
	/// <summary>
	/// Interface for Savegame objects after Version 2.
	/// </summary>
	[Serializable]
	public abstract class ISaveGameDataV2: ISaveGameData {
		/// <summary>
		/// Public so it is serialized together with the data.
		/// </summary>
		public long playTime = 0;
		
		public void SetPlayTime(long _playTime){
			this.playTime = _playTime;
		}
		public long PlayTime {
			get {
				return this.playTime;
			}
		}
		
		/// <summary>
		/// Implementined this to add extra data to save files, which is displayed on the overview
		/// </summary>
		public virtual Dictionary<string, string> GetMeta(){
			// Null means the save has no extra meta data.
			return null;
		}
	}
	
	/// <summary>
	/// Interface for Savegame objects after Version 3.
	/// </summary>
	[Serializable]
	public abstract class SaveGameDataV3 {
		/// <summary>
		/// Does not derive from ISaveGameData. V3 data carries no timestamp or play time of its
		/// own; SaveGameV3Container holds them.
		/// </summary>
		public abstract int Version { get; }
		
		/// <summary>
		/// Implementined this to add extra data to save files, which is displayed on the overview
		/// </summary>
		/// <returns>Key-Value pairs used as Metadata for the savegame</returns>
		public virtual Dictionary<string, string> GetMeta(){
			return null;
		}
	}
}
