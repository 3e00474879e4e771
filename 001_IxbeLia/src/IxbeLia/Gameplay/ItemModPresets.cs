using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using IxbeLia.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Terraria;

namespace IxbeLia.Gameplay
{
	/// <summary>
	/// The item presets of older versions: each file in IxbeLia/ItemModPresets names items and the
	/// fields changed on them ({"Name", "Author", "Items": [{"NetID", "Changes": {"damage": 50}}]}).
	/// The item library imports them as items of its own.
	/// </summary>
	public static class ItemModPresets
	{
		public sealed class ItemMod
		{
			public int NetID;

			/// <summary>The item's fields by name, with their changed values.</summary>
			public Dictionary<string, JToken> Changes = new Dictionary<string, JToken>();

			/// <summary>Puts the changes on <paramref name="item"/> and marks it as made by the preset.</summary>
			public void ApplyToItem(Item item, string presetName)
			{
				foreach (KeyValuePair<string, JToken> change in Changes)
				{
					FieldInfo field = typeof(Item).GetField(change.Key, BindingFlags.Public | BindingFlags.Instance);
					if (field != null)
						field.SetValue(item, change.Value.ToObject(field.FieldType));
				}
				item.modifiedByItemMods = true;
				item.itemModPresetName = presetName;
			}
		}

		public sealed class Preset
		{
			public string Name = "";
			public string Author = "";
			public List<ItemMod> Items = new List<ItemMod>();
		}

		public static List<Preset> Presets = new List<Preset>();

		public static string Folder => Path.Combine(ClientSettings.IxbeLiaFolder, "ItemModPresets");

		/// <summary>Reads every preset file again; a file that can't be read is left out (and logged).</summary>
		public static void RefreshAllPresets()
		{
			var presets = new List<Preset>();
			if (Directory.Exists(Folder))
			{
				foreach (string file in Directory.GetFiles(Folder, "*.json"))
				{
					try
					{
						Preset preset = JsonConvert.DeserializeObject<Preset>(File.ReadAllText(file));
						if (preset == null)
							continue;
						if (string.IsNullOrWhiteSpace(preset.Name))
							preset.Name = Path.GetFileNameWithoutExtension(file);
						presets.Add(preset);
					}
					catch (Exception ex)
					{
						ClientLog.LogException(ex);
					}
				}
			}
			Presets = presets;
		}
	}
}
