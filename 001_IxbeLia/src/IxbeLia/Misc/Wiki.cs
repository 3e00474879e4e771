using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxbeLia.Core;
using IxbeLia.Menu;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.GameContent.UI;
using Terraria.ID;
using Terraria.Localization;
using Terraria.UI;

namespace IxbeLia.Misc;

// Hovering an item in the inventory while holding the wiki lookup key swaps the cursor; clicking then
// opens the hovered item's wiki page in the browser.
public static class Wiki
{
	public const int WikiCursorId = 1000;
	public const string DefaultKey = "Q";

	[Setting("ShiftWikiLookup")]
	public static bool Enabled = true;
	[Setting("WikiKeyMoved")]
	public static bool KeyMoved; // set once the old left shift binding has been moved to q

	public static bool TryWikiHover(Item item)
	{
		// Skipped while chat or another text field is taking input, so typing the key there does
		// nothing.
		if (!Enabled || item == null || item.IsAir || !Main.playerInventory || Main.drawingPlayerChat || InputState.PlayerInputWritingText())
			return false;
		if (!Terraria.GameInput.PlayerInput.Triggers.Current.KeyStatusHandler("Wiki Lookup"))
			return false;
		// TryWikiClick only acts while this override is set, so a click opens the wiki only over a
		// hovered item with the key held.
		Main.cursorOverride = WikiCursorId;
		return true;
	}

	// move any binding still on left shift to q, unless the player has already re-bound it themselves
	public static void MoveOldKey()
	{
		if (KeyMoved)
			return;
		// Set before the loop, so this runs only once even when no profile needed moving.
		KeyMoved = true;
		bool changed = false;
		foreach (var profile in Terraria.GameInput.PlayerInput.Profiles.Values)
		{
			if (!profile.InputModes[Terraria.GameInput.InputMode.Keyboard].KeyStatus.TryGetValue("Wiki Lookup", out var keys))
				continue;
			// Only a binding that is exactly LeftShift alone is moved. Any other binding is left
			// untouched.
			if (keys.Count == 1 && keys[0] == "LeftShift")
			{
				keys[0] = DefaultKey;
				changed = true;
			}
		}
		// Saved only when a profile actually changed.
		if (changed)
			Terraria.GameInput.PlayerInput.Save();
	}

	public static bool TryWikiClick(Item item)
	{
		if (Main.cursorOverride != WikiCursorId || item == null || item.IsAir)
			return false;
		OpenWiki(item.type);
		return true;
	}

	// the wiki's search lists matching pages; following it for a unique name lands straight on the page
	public static void OpenWiki(int itemType)
	{
		string name = Lang.GetItemNameValue(itemType);
		string lang = Language.ActiveCulture.CultureInfo.TwoLetterISOLanguageName;
		// the wiki serves a handful of translated versions; any other culture just gets the english one
		string prefix = new[] { "de", "es", "fr", "it", "pl", "pt", "ru", "zh" }.Contains(lang) ? "/" + lang : "";
		// Example: "Iron Pickaxe" is escaped to "Iron%20Pickaxe".
		string url = "https://terraria.wiki.gg" + prefix + "/wiki/Special:Search?search=" + Uri.EscapeDataString(name) + "&go=Go";
		SoundEngine.PlaySound(SoundID.MenuTick);
		try
		{
			ReLogic.OS.Platform.Get<ReLogic.OS.IPathService>().OpenURL(url);
		}
		catch (Exception e)
		{
			// A failure to open the browser is reported in chat instead of thrown.
			ClientChat.Error("Could not open the wiki: " + e.Message);
		}
	}

	public static void DrawWikiCursor(SpriteBatch spriteBatch)
	{
		Texture2D texture = TextureAssets.Extra[48].Value; // the emote spritesheet
		const int emoteidle = 87;
		int blink = (int)(Main.timeForVisualEffects / 30) % 2 == 0 ? 0 : 1; // alternates between two frames
		// With emoteidle 87, the column is 174 % 8 = 6, plus blink (6 or 7), and the row is 1 +
		// 87/4 = 22.
		Rectangle frame = texture.Frame(8, EmoteBubble.EMOTE_SHEET_VERTICAL_FRAMES, emoteidle * 2 % 8 + blink, 1 + emoteidle / 4);
		// Crops a 14×18 area inside the frame, starting at offset (8, 2).
		Rectangle source = new Rectangle(frame.X + 8, frame.Y + 2, 14, 18);
		float scale = 1.25f * Main.cursorScale;
		Vector2 mouse = new Vector2(Main.mouseX, Main.mouseY);
		// The shadow is drawn first, so the cursor appears on top of it.
		spriteBatch.Draw(texture, mouse + new Vector2(2f, 2f), source, Color.Black * 0.45f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
		spriteBatch.Draw(texture, mouse, source, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
	}
}
