/*
 * Defines developer message kinds and a contract for messages that apply themselves and convert to
 * and from JSON.
 */
using UnityEngine;

namespace aldetor.DevMsg
{
	public enum DevMsgType
	{
		GiveDiamonds,
		GiveDarkMatter
	}
	
	public interface IDevMsg
	{
		DevMsgType Type { get; }
		
		void Apply();
		
		void FromJson( string _json );
		
		string GetJson();
	}
}
