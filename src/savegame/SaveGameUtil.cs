using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace aldetor.savegame
{
	/// <summary>
	/// Version conversion of save objects and the JSON format of every save file.
	/// </summary>
	public static class SaveGameUtil
	{
		/// <summary>
		/// Type names in save files name classes of the game only, without the assembly.
		/// </summary>
		private class GameTypeBinder : ISerializationBinder
		{
			public Type BindToType(string _assemblyName, string _typeName)
			{
				return typeof(SaveGameUtil).Assembly.GetType(_typeName, true);
			}

			public void BindToName(Type _type, out string _assemblyName, out string _typeName)
			{
				_assemblyName = null;
				_typeName = _type.FullName;
			}
		}

		/// <summary>
		/// [Serializable] classes are written field by field, private fields included, and no
		/// properties; fields typed abstract or object carry a "$type"; collections that a
		/// constructor fills are replaced, not appended to.
		/// </summary>
		public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings {
			ContractResolver = new DefaultContractResolver { IgnoreSerializableAttribute = false },
			TypeNameHandling = TypeNameHandling.Auto,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			SerializationBinder = new GameTypeBinder()
		};

		/// <summary>
		/// The step of every SaveData_vNN.Convert chain: a T comes back as it is, null gives a new T
		/// with its defaults, anything else is first brought to the previous version and its
		/// same-named fields are copied into a new T.
		/// </summary>
		public static T ConvertSaveGame<T>(object _obj, Func<object, object> _previousConvert = null) where T : class, new()
		{
			if (_obj is T)
			{
				return (T)_obj;
			}
			T result = new T();
			if (_obj == null)
			{
				return result;
			}
			object source = _previousConvert != null ? _previousConvert(_obj) : _obj;
			if (source == null)
			{
				return result;
			}
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			foreach (FieldInfo field in typeof(T).GetFields(flags))
			{
				FieldInfo from = source.GetType().GetField(field.Name, flags);
				if (from != null && field.FieldType.IsAssignableFrom(from.FieldType))
				{
					field.SetValue(result, from.GetValue(source));
				}
			}
			return result;
		}

		private static string categoryPath(string _category)
		{
			return Path.Combine(Application.persistentDataPath, _category + ".dat");
		}

		/// <summary>
		/// Reads what SaveDataToFile wrote for the category; null if there is nothing readable.
		/// </summary>
		public static object LoadDataFromFile(string _category)
		{
			string path = categoryPath(_category);
			if (!File.Exists(path))
			{
				return null;
			}
			try
			{
				return JsonConvert.DeserializeObject<object>(File.ReadAllText(path), JsonSettings);
			}
			catch (Exception e)
			{
				Debug.LogWarning("Could not read " + path + ": " + e.Message);
				return null;
			}
		}

		public static void SaveDataToFile(object _data, string _category)
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(categoryPath(_category), JsonConvert.SerializeObject(_data, typeof(object), JsonSettings));
		}
	}
}
