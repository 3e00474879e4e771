/*
 * Shows one modal panel for a received share and picks its layout by kind. A character never opens
 * here. Its file goes to the dropped-file screen, or, if the file is not on disk yet, the transfer
 * is requested. A style or schematic is stored in the static `_kind` and `_item`, which `Draw`
 * reads each frame while `IsOpen`. Both layouts start from `Frame`, and a button that calls
 * `Close` is followed by a return, so nothing later in that frame reads the cleared item.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.OS;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using IxbeLia.Core;
using IxbeLia.Gameplay;
using IxbeLia.Languages;
using IxbeLia.Menu;

namespace IxbeLia.Sharing
{
	/// <summary>
	/// What you do when someone shares something with you: look at a shared character style, open the character
	/// file (the same screen as a dropped character file), or get the schematic you then paste the way a file
	/// dropped on the game is pasted. One dialog for every kind, so a share reads the same whatever it is.
	/// </summary>
	public static class ShareDialog
	{
		/// <summary>
		/// Only `_item` decides this; `Close` leaves `_kind` at its last value until the next
		/// `Open`.
		/// </summary>
		public static bool IsOpen { get { return _item != null; } }

		public static void Open(ShareKind kind, ShareInbox.Item item)
		{
			// A null item changes nothing, so a dialog already showing stays as it was.
			if (item == null) return;
			if (kind == ShareKind.Character)
			{
				// The character file opens on its own screen, same as a dropped character file.
				if (item.Path != null && System.IO.File.Exists(item.Path)) PlayerFileDropDialog.Open(item.Path);
				else
				{
					// Either the path is null or the file is gone, so the transfer is asked for by
					// code and the player is told; the dialog state is left untouched.
					ShareTransfer.Want(item.Code, ShareKind.Character);
					ClientChat.Info(L10n.F("{0} is still on the way: it opens when it arrives.", string.IsNullOrEmpty(item.Name) ? L10n.T("The character") : item.Name));
				}
				return;
			}
			// The other two drop dialogs are shut first so only one panel competes for the screen
			// and clicks.
			PlayerFileDropDialog.Close();
			FileShareDialog.Close();
			_kind = kind;
			_item = item;
			SoundEngine.PlaySound(10);
		}

		public static void Close() { _item = null; }

		public static void Draw(SpriteBatch sb, int screenW, int screenH)
		{
			if (_item == null) return;
			if (_kind == ShareKind.Style) DrawStyle(sb, screenW, screenH);
			else DrawSchematic(sb, screenW, screenH);
			// Escape is checked after the layout has drawn, so this frame's buttons still run
			// before the dialog closes.
			UiKit.EndFrame();
			if (Main.keyState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Escape)) Close();
		}

		private static Rectangle Frame(SpriteBatch sb, int screenW, int screenH, string title, int height)
		{
			// Width is capped at 520 or the screen minus a 16px margin on each side, then
			// centered; with screenW 400, w is 368 and the box starts at x 16.
			int w = Math.Min(520, screenW - 32);
			var box = new Rectangle((screenW - w) / 2, (screenH - height) / 2, w, height);
			UiKit.Panel(sb, box, new Color(33, 43, 79) * 0.97f);
			Utils.DrawBorderStringBig(sb, L10n.T(title), new Vector2(box.Center.X, box.Y + 28), new Color(255, 231, 69), 0.5f, 0.5f, 0.5f);
			return box;
		}

		// --------------------------------------------------------------------- a character's look

		private static void DrawStyle(SpriteBatch sb, int screenW, int screenH)
		{
			var look = _item.Look;
			// A style share without a look has nothing to show, so the dialog closes itself.
			if (look == null) { Close(); return; }
			var box = Frame(sb, screenW, screenH, "Character style", 290);
			// The character wearing the look, with its name, hairstyle and color swatches next to it.
			var portrait = new Rectangle(box.X + 24, box.Y + 56, 96, 110);
			UiKit.Portrait(sb, _item.Mannequin, portrait, 1.4f, new Color(20, 26, 50) * 0.9f);
			float tx = portrait.Right + 16;
			float tw = box.Right - 20 - tx;
			// An empty name or the literal "Style" falls back to the generic title; a look named
			// Guide gives "Guide's style".
			string title = string.IsNullOrWhiteSpace(look.Name) || look.Name == "Style" ? L10n.T("Character style") : L10n.F("{0}'s style", look.Name);
			UiKit.Text(sb, title, tx, portrait.Y + 14, Color.White, 1f, tw);
			// Hair and SkinVariant are zero-based, so they are shown plus one.
			UiKit.Text(sb, "[c/9AA7BE:" + L10n.F("Hairstyle {0}, clothing style {1}", look.Hair + 1, look.SkinVariant + 1) + "]", tx, portrait.Y + 40, Color.White, 0.75f, tw);
			// The colors as swatches, with their hex under the tooltip: a style is a recipe, so the colors matter.
			var swatches = new[] { look.HairColor, look.EyeColor, look.SkinColor, look.ShirtColor, look.UnderShirtColor, look.PantsColor, look.ShoeColor };
			string[] swatchNames = { "Hair", "Eyes", "Skin", "Shirt", "Undershirt", "Pants", "Shoes" };
			int swatch = 22;
			for (int i = 0; i < swatches.Length; i++)
			{
				// Each swatch is 22px with a 6px gap, so swatch i starts at tx + 28·i; the seven
				// span 190px.
				var rect = new Rectangle((int)tx + i * (swatch + 6), portrait.Y + 60, swatch, swatch);
				Utils.DrawInvBG(sb, rect, new Color(20, 26, 50) * 0.9f);
				// The single pixel of MagicPixel, tinted and stretched, fills the swatch inset by
				// 4px on every side.
				sb.Draw(TextureAssets.MagicPixel.Value, new Rectangle(rect.X + 4, rect.Y + 4, rect.Width - 8, rect.Height - 8), new Rectangle(0, 0, 1, 1), swatches[i]);
				// The hex is built from R, G and B only, without alpha; R 255, G 128, B 0 reads
				// "#FF8000".
				if (rect.Contains(UiKit.Mouse)) Main.instance.MouseText(L10n.T(swatchNames[i]) + "  #" + swatches[i].R.ToString("X2") + swatches[i].G.ToString("X2") + swatches[i].B.ToString("X2"), 0);
			}
			UiKit.Text(sb, "[c/9AA7BE:" + L10n.T("Only the look: your items, stats and name stay yours.") + "]", tx, portrait.Y + 98, Color.White, 0.7f, tw);

			// Two button columns: the box width minus 24px margins on each side and a 10px gap,
			// halved; a 520px box gives 231. The right column starts 10px past the left one.
			int innerW = (box.Width - 48 - 10) / 2;
			int by = portrait.Bottom + 18;
			// Read once before the buttons, so after `Add` the label and disabled state change on
			// the next frame.
			bool inStyles = StyleLibrary.Has(look);
			// Wearing needs a loaded world, so the button is disabled on the main menu.
			if (UiKit.Button(sb, new Rectangle(box.X + 24, by, innerW, 38), "Try it on", UiKit.Green, enabled: !Main.gameMenu, tooltip: "Puts this hair, clothes and colors on you.\nRestore My Character (your Player List row, or .wear restore) brings yours back."))
			{
				CharacterPresets.Wear(_item.Mannequin, WearParts.Look, title);
				Close();
				return;
			}
			if (UiKit.Button(sb, new Rectangle(box.X + 34 + innerW, by, innerW, 38), "Copy for creation", UiKit.Blue, enabled: true, tooltip: "Copies it as a player template: in character creation, the paste template button puts it on a new character."))
			{
				// A clipboard failure is only logged; the player sees no chat message then.
				try { Platform.Get<IClipboard>().Value = look.ToTemplate(); ClientChat.Info("Style copied: paste it in character creation."); }
				catch (Exception ex) { ClientLog.LogException(ex); }
			}
			by += 46;
			if (UiKit.Button(sb, new Rectangle(box.X + 24, by, innerW, 38), inStyles ? "In my styles" : "Keep in my styles", UiKit.Purple, enabled: !inStyles, tooltip: "Saves it in IxbeLia > Sharing > Styles, to try on or send later."))
			{
				StyleLibrary.Add(look);
				SoundEngine.PlaySound(12);
			}
			if (UiKit.Button(sb, new Rectangle(box.X + 34 + innerW, by, innerW, 38), "Close", UiKit.Red, enabled: true)) Close();
		}

		// --------------------------------------------------------------------- a schematic

		private static void DrawSchematic(SpriteBatch sb, int screenW, int screenH)
		{
			var entry = _item.Schematic;
			// A schematic share without an entry closes the dialog the same way.
			if (entry == null) { Close(); return; }
			var box = Frame(sb, screenW, screenH, "Schematic", 312);
			// The map drawing fits the box whatever size the capture was, so a schematic the size of the Dungeon
			// still reads at a glance before you decide to bring it in.
			var picture = new Rectangle(box.X + 24, box.Y + 56, 200, 132);
			Utils.DrawInvBG(sb, picture, new Color(20, 26, 50) * 0.9f);
			var inner = new Rectangle(picture.X + 6, picture.Y + 6, picture.Width - 12, picture.Height - 12);
			sb.Draw(TextureAssets.MagicPixel.Value, inner, new Rectangle(0, 0, 1, 1), new Color(10, 14, 28));
			var preview = SchematicShare.PreviewOf(entry);
			if (preview != null)
			{
				// Uniform fit that keeps the aspect ratio: inner 188x120 with a 400x100 preview
				// gives sc 0.47, drawn 188x47 and centered; `Max` keeps each side at least 1px.
				var sc = Math.Min((float)inner.Width / preview.Width, (float)inner.Height / preview.Height);
				int dw = Math.Max(1, (int)(preview.Width * sc)), dh = Math.Max(1, (int)(preview.Height * sc));
				sb.Draw(preview, new Rectangle(inner.Center.X - dw / 2, inner.Center.Y - dh / 2, dw, dh), Color.White);
			}
			else UiKit.Text(sb, "[c/9AA7BE:" + L10n.T(entry.Ready ? "Drawing..." : "Not here yet") + "]", inner.Center.X, inner.Center.Y, Color.White, 0.75f, inner.Width, centered: true);
			float tx = picture.Right + 16;
			float tw = box.Right - 20 - tx;
			UiKit.Text(sb, string.IsNullOrWhiteSpace(entry.Name) ? L10n.T("Schematic") : entry.Name, tx, picture.Y + 14, Color.White, 1f, tw);
			UiKit.Text(sb, L10n.F("{0} x {1} tiles", entry.Width, entry.Height), tx, picture.Y + 40, Color.White, 0.85f, tw);
			// The inbox item's sender wins over the entry's own when both are set.
			if (!string.IsNullOrEmpty(entry.From) || !string.IsNullOrEmpty(_item.From)) UiKit.Text(sb, "[c/9AA7BE:" + L10n.F("From {0}", string.IsNullOrEmpty(_item.From) ? entry.From : _item.From) + "]", tx, picture.Y + 64, Color.White, 0.75f, tw);
			string state;
			// The checks run in order: uploading, then ready, then failed, then still receiving.
			if (entry.Uploading) state = L10n.T("Uploading") + " " + ((int)(entry.Progress * 100)) + "%";
			else if (entry.Ready) state = "[c/8CF08C:" + L10n.T(entry.Mine ? (entry.Uploaded ? "Shared on archive.org" : "Ready") : "Received") + "]";
			else if (entry.Failed) state = "[c/FF8C8C:" + L10n.T("Couldn't get it from archive.org.") + "]";
			else
			{
				// What is actually moving right now: a file still coming through the chat counts as much as the
				// entry's own progress, whichever is further along.
				var transfer = ShareTransfer.Get(entry.Code);
				float moved = Math.Max(entry.Progress, transfer != null ? transfer.Fraction : 0f);
				// The archive wait text shows only while nothing has moved; Progress 0 with the
				// transfer at 0.4 reads "Receiving 40%".
				state = L10n.T(entry.Status == "Waiting for archive.org" && moved <= 0f ? "Waiting for archive.org" : "Receiving") + " " + ((int)(moved * 100)) + "%";
			}
			UiKit.Text(sb, state, tx, picture.Y + 90, Color.White, 0.75f, tw);
			UiKit.Text(sb, "[c/9AA7BE:" + L10n.T("Pasting works like dropping the file on the game.") + "]", tx, picture.Y + 114, Color.White, 0.7f, tw);

			int innerW = (box.Width - 48 - 10) / 2;
			int by = picture.Bottom + 18;
			// Pasting needs a ready entry and a loaded world.
			if (UiKit.Button(sb, new Rectangle(box.X + 24, by, innerW, 38), "Paste it", UiKit.Green, enabled: entry.Ready && !Main.gameMenu, tooltip: "Loads it to paste, like dropping the file on the game."))
			{
				SchematicShare.Paste(entry);
				Close();
				return;
			}
			// Saving needs only a ready entry, so it also works from the main menu.
			if (UiKit.Button(sb, new Rectangle(box.X + 34 + innerW, by, innerW, 38), "Save to my schematics", UiKit.Blue, enabled: entry.Ready, tooltip: "Copies it into your Schematics folder (never over another file)."))
				SchematicShare.SaveCopy(entry);
			by += 46;
			if (UiKit.Button(sb, new Rectangle(box.X + 24, by, innerW, 38), "Send in chat", UiKit.Purple, enabled: entry.Ready && !Main.gameMenu, tooltip: "Links it in the chat line again."))
			{
				// The dialog closes before the link goes to the chat line, then returns so the
				// cleared item is not read again.
				Close();
				ShareChat.LinkSchematic(entry.Path);
				return;
			}
			if (UiKit.Button(sb, new Rectangle(box.X + 34 + innerW, by, innerW, 38), "Close", UiKit.Red, enabled: true)) Close();
		}

		/// <summary>
		/// Static state shared by `Open`, `Draw` and `Close`; only one share can be shown at a
		/// time.
		/// </summary>
		private static ShareKind _kind;
		private static ShareInbox.Item _item;
	}
}
