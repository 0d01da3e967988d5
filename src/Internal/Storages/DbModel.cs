/*
 * Holds one database row as a column-name-to-value dictionary and gives subclasses typed getters
 * and setters over it. The repository fills the dictionary through SetData and writes it back
 * through GetData. Every setter goes through SetValue, which marks the model dirty. Values stored
 * as JSON strings are parsed once per column into caches that hold the live objects. Update writes
 * those objects back as strings, so later changes made to them reach the row.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Storages
{
	internal abstract class DbModel
	{
		internal const string ID_KEY = "id";

		/// <summary>
		/// Raw column values, as set or as loaded. A missing key and a null value both count as
		/// absent for HasValue and IsNull.
		/// </summary>
		private readonly Dictionary<string, object> data = new Dictionary<string, object>();
		/// <summary>
		/// Deserialized objects per column. Later GetSerializable calls return the same instance
		/// instead of parsing again.
		/// </summary>
		private readonly Dictionary<string, object> serializableDataCache = new Dictionary<string, object>();
		private readonly Dictionary<string, JObject> jsonDataCache = new Dictionary<string, JObject>();
		
		/// <summary>
		/// A model counts as stored once it has a nonzero Id. The repository sets Id on insert and
		/// resets it to 0 after a successful delete.
		/// </summary>
		public bool IsStored => Id != 0;
		public long Id
		{
			get
			{
				if (!data.ContainsKey(ID_KEY)) return 0;
				return (long) data[ID_KEY];
			}
			internal set { data[ID_KEY] = value; }
		}
		
		public bool IsDirty { get; internal set; }
		
		internal IReadOnlyDictionary<string, object> GetData()
		{
			return data;
		}

		internal void SetData(IReadOnlyDictionary<string, object> loadData)
		{
			data.Clear();
			foreach (var pair in loadData)
				data[pair.Key] = pair.Value;
		}

		internal void ClearData()
		{
			data.Clear();
		}
		
		internal bool HasValue(string columnName)
		{
			return data.ContainsKey(columnName) && data[columnName] != null;
		}

		protected bool IsNull(string columnName)
		{
			return !data.ContainsKey(columnName) || data[columnName] == null;
		}
		
		protected bool GetBool(string columnName, bool defaultValue = false)
		{
			if (!HasValue(columnName)) return defaultValue;
			
			// Accepts bool and also the 0/1 integers that SetBool writes, so a column set with
			// true reads back as true. Any other stored type, such as a string, throws.
			switch (data[columnName])
			{
				case bool value: return value;
				case long value: return value != 0L;
				case int value: return value != 0;
			}
			
			throw new System.ArgumentOutOfRangeException();
		}

		protected long GetLong(string columnName, long defaultValue = 0L)
		{
			if (!HasValue(columnName)) return defaultValue;
			// Convert.ToInt64 accepts any convertible value, so a stored int 5 and the string "42"
			// both read back as longs.
			return System.Convert.ToInt64(data[columnName]);
		}

		protected double GetDouble(string columnName, double defaultValue = 0.0)
		{
			if (!HasValue(columnName)) return defaultValue;
			return System.Convert.ToDouble(data[columnName]);
		}

		protected string GetString(string columnName, string defaultValue = null)
		{
			if (!HasValue(columnName)) return defaultValue;

			return data[columnName] == null ? null : System.Convert.ToString(data[columnName]);
		}

		protected T GetSerializable<T>(string columnName, T defaultValue = default(T))
		{
			if (!HasValue(columnName)) return defaultValue;
			
			// Only the first read parses the string. Later reads return the cached object, so
			// changes the caller makes to it are kept for Update.
			if (!serializableDataCache.ContainsKey(columnName))
			{
				var stringData = System.Convert.ToString(data[columnName]);
				serializableDataCache[columnName] = JsonConvert.DeserializeObject<T>(stringData);
			}
				
			return (T) serializableDataCache[columnName];
		}
		
		protected JObject GetJson(string columnName, JObject defaultValue = null)
		{
			if (!HasValue(columnName))
				return defaultValue;

			if (!jsonDataCache.ContainsKey(columnName))
			{
				var jsonStringData = System.Convert.ToString(data[columnName]);
				jsonDataCache[columnName] = JObject.Parse(jsonStringData);
			}

			return jsonDataCache[columnName];
		}
		
		protected void SetNull(string columnName)
		{
			SetValue(columnName, null);
		}
		
		protected void SetBool(string columnName, bool value)
		{
			SetValue(columnName, value ? 1 : 0);
		}
		
		protected void SetLong(string columnName, long value)
		{
			SetValue(columnName, value);
		}
		
		protected void SetDouble(string columnName, double value)
		{
			SetValue(columnName, value);
		}
		
		protected void SetString(string columnName, string value)
		{
			SetValue(columnName, value);
		}
		
		protected void SetSerializable<T>(string columnName, T value)
		{
			// Caching the value itself lets later GetSerializable calls skip parsing the string
			// just written.
			serializableDataCache[columnName] = value;
			SetValue(columnName, value != null ? JsonConvert.SerializeObject(value) : null);
		}

		protected void SetJson(string columnName, JObject json)
		{
			jsonDataCache[columnName] = json;
			SetValue(columnName, json?.ToString(Formatting.None));
		}
		
		private void SetValue(string columnName, object value)
		{
			data[columnName] = value;
			IsDirty = true;
		}

		/// <summary>
		/// Re-serializes every cached object and JSON value into its column, and marks the model
		/// dirty whenever any cache entry exists. For example, if a caller adds an item to a list
		/// returned by GetSerializable, Update writes the longer list's JSON into the row.
		/// </summary>
		public void Update()
		{
			foreach (var entry in serializableDataCache)
			{
				var valueString = entry.Value != null ? JsonConvert.SerializeObject(entry.Value) : null;
				SetValue(entry.Key, valueString);
			}

			foreach (var entry in jsonDataCache)
				SetValue(entry.Key, entry.Value?.ToString(Formatting.None));
		}
	}
}
