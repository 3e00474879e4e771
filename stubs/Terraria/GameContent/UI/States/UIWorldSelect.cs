// Stand-in for the game's world pages (UIWorldSelect, UIWorldCreation, UIWorldListItem): plain
// pages and rows that keep their world and state (the world select lists the player's worlds); the
// game's world generation is not rebuilt.
using Terraria.GameContent.UI.Elements;
using Terraria.IO;
using Terraria.UI;

namespace Terraria.GameContent.UI.States
{
	public partial class UIWorldSelect : UIState
	{
		public static WorldFileData NewlyGeneratedWorld;

		/// <summary>The player's worlds, a row each.</summary>
		public override void OnActivate()
		{
			Main.LoadWorlds();
			RemoveAllChildren();
			var list = new UIList { Width = StyleDimension.Fill, Height = StyleDimension.Fill };
			for (int i = 0; i < Main.WorldList.Count; i++)
				list.Add(new UIWorldListItem(Main.WorldList[i], i, true));
			Append(list);
		}
	}

	public partial class UIWorldCreation : UIState
	{
	}
}

namespace Terraria.GameContent.UI.Elements
{
	/// <summary>A world's row in a list: its name, and whether it can be played.</summary>
	public partial class UIWorldListItem : UIPanel
	{
		private readonly WorldFileData _data;
		private readonly int _orderInList;
		private readonly bool _canBePlayed;

		public UIWorldListItem(WorldFileData data, int orderInList, bool canBePlayed, bool hasBeenSeenByPlayer = true, bool isNewlyGenerated = false)
		{
			_data = data;
			_orderInList = orderInList;
			_canBePlayed = canBePlayed;
			Height.Set(96f, 0f);
			Width.Set(0f, 1f);
			Append(new UIText(data.Name ?? ""));
			OnLeftClick += (evt, element) => Play();
		}

		/// <summary>Plays the world: in the multiplayer menu, its host options come first; alone it is entered.</summary>
		private void Play()
		{
			if (!_canBePlayed)
				return;
			_data.SetAsActive();
			if (Main.menuMultiplayer)
				Main.OpenHostOptions();
			else
				WorldFile.LoadWorld();
		}

		public override int CompareTo(object obj) => obj is UIWorldListItem other ? _orderInList.CompareTo(other._orderInList) : base.CompareTo(obj);
	}
}
