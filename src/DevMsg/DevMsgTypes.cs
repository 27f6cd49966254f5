/*
 * Describes developer messages and turns them into actions. DevMsgRegistry maps a message-type
 * name to a concrete IDevMsg class and creates a fresh instance of it. FromJson on that instance
 * loads a payload, and Apply credits the payload's amount to the wallet. The entry and action
 * classes are plain JsonUtility-serializable records.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace aldetor.DevMsg {
	[Serializable]
	public class DevMsgGetResultEntry {
		public int created;
		public int ack;
		public string msgId;
		public string message;
		public List<DevMsgAction> actions;
	}

	[Serializable]
	public class DevMsgAction {
		public string type;
		public string payload;
	}

	public class DevMsgRegistry {
		private static Dictionary<DevMsgType,Type> registry;
		static DevMsgRegistry () {
			registry = new Dictionary<DevMsgType,Type>();
			registry.Add( DevMsgType.GiveDiamonds, typeof( GiveDiamondsDevMsg ) );
			registry.Add( DevMsgType.GiveDarkMatter, typeof( GiveDarkMatterDevMsg ) );
		}

		/// <summary>
		/// Returns null when the name is not a DevMsgType member, because Enum.Parse throws and the
		/// exception is swallowed. It also returns null when the parsed type has no registry entry.
		/// </summary>
		public static IDevMsg Get( string _type ) {
			DevMsgType type = DevMsgType.GiveDiamonds;
			bool success = false;
			try {
				type = (DevMsgType)Enum.Parse(typeof(DevMsgType),_type);
				success=true;
			}
			catch(Exception ) {

			}
			if (success && registry.ContainsKey(type)) {
				// CreateInstance needs a parameterless constructor on each registered class.
				return Activator.CreateInstance( registry[type] ) as IDevMsg; 
			}
			return null;
		}
	}
	
	
	public class GiveDiamondsDevMsg : IDevMsg {
		/// <summary>
		/// The payload starts with Amount 0, so calling Apply before FromJson adds nothing.
		/// </summary>
		Payload p = new Payload();
		
		public DevMsgType Type {
			get { return DevMsgType.GiveDiamonds; }
		}
		
		public void Apply () {
			WalletManager.Instance.AddDiamonds( p.Amount ,true);
		}
		
		public string GetJson() {
			return JsonUtility.ToJson( p );
		}
		
		public void FromJson(string _json)  {
			p = JsonUtility.FromJson<Payload>( _json );
		}
		
		[Serializable]
		public class Payload {
			public double Amount;
		}
	}

	public class GiveDarkMatterDevMsg : IDevMsg {
		Payload p = new Payload();
		
		public DevMsgType Type {
			get { return DevMsgType.GiveDarkMatter; }
		}
		
		public void Apply () {
			WalletManager.Instance.AddDarkMatter( p.Amount ,true);
		}
		
		public string GetJson() {
			return JsonUtility.ToJson( p );
		}
		
		public void FromJson(string _json)  {
			p = JsonUtility.FromJson<Payload>( _json );
		}
		
		[Serializable]
		public class Payload {
			public double Amount;
		}
	}
}
