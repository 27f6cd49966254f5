using System.Collections.Generic;

namespace aldetor
{
	/// <summary>
	/// Values handed from one scene to the next; plain C# singleton, so scene loads keep it.
	/// </summary>
	public class InterSceneContext
	{
		private static InterSceneContext instance;
		public static InterSceneContext Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new InterSceneContext();
				}
				return instance;
			}
		}

		private Dictionary<string, object> values = new Dictionary<string, object>();

		private InterSceneContext()
		{
		}

		public void Set(string _key, object _value)
		{
			values[_key] = _value;
		}

		/// <summary>
		/// The value stored under the key, or the default when there is none of type T.
		/// </summary>
		public T Get<T>(string _key, T _default)
		{
			object value;
			if (values.TryGetValue(_key, out value) && value is T)
			{
				return (T)value;
			}
			return _default;
		}
	}
}
