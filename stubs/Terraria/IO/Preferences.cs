// Stand-in for the game's Preferences: a settings file of named values, kept as JSON at its path.
// Get returns the default for a missing key; Save writes every value, Load reads them back.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Terraria.IO
{
	public class Preferences
	{
		private readonly object _lock = new object();
		private Dictionary<string, object> _data = new Dictionary<string, object>();
		public readonly string Path;

		public Preferences(string path, bool parseAllTypes = false, bool useBson = false)
		{
			Path = path;
		}

		/// <summary>Reads the file; false where it is missing or can't be read.</summary>
		public bool Load()
		{
			lock (_lock)
			{
				if (!File.Exists(Path))
					return false;
				try
				{
					var read = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(Path));
					_data = read ?? new Dictionary<string, object>();
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		public bool Save(bool canCreateFile = true)
		{
			lock (_lock)
			{
				try
				{
					if (!canCreateFile && !File.Exists(Path))
						return false;
					string dir = System.IO.Path.GetDirectoryName(Path);
					if (!string.IsNullOrEmpty(dir))
						Directory.CreateDirectory(dir);
					File.WriteAllText(Path, JsonConvert.SerializeObject(_data, Formatting.Indented));
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		public void Clear()
		{
			lock (_lock)
				_data.Clear();
		}

		public void Put(string name, object value)
		{
			lock (_lock)
				_data[name] = value;
		}

		public bool Contains(string name)
		{
			lock (_lock)
				return _data.ContainsKey(name);
		}

		public T Get<T>(string name, T defaultValue)
		{
			lock (_lock)
			{
				if (!_data.TryGetValue(name, out object value))
					return defaultValue;
				try
				{
					if (value is T typed)
						return typed;
					return value == null ? defaultValue : JToken.FromObject(value).ToObject<T>();
				}
				catch (Exception)
				{
					return defaultValue;
				}
			}
		}

		public void Get<T>(string name, ref T currentValue) => currentValue = Get(name, currentValue);
	}
}
