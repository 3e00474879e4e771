using System;
using System.Collections.Generic;
using System.IO;
using IxbeLia.Core;
using IxbeLia.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.GameContent;

namespace IxbeLia.Building
{
	/// <summary>
	/// The select, copy and paste tool: the marked area, the copied tiles (column by column, x outer),
	/// and the clicks in the world that mark corners or place the copy. Ctrl+Z undoes the last paste.
	/// </summary>
	public static class Selection
	{
		/// <summary>The copy: SchematicSizeX columns of SchematicSizeY tiles each.</summary>
		public static List<TileCopy> CopiedTiles = new List<TileCopy>();
		public static int SchematicSizeX;
		public static int SchematicSizeY;

		/// <summary>The two corners of the marked area.</summary>
		public static Point SelectionA;
		public static Point SelectionB;
		/// <summary>The corners the last copy was taken from.</summary>
		public static Point CopyStartA;
		public static Point CopyStartB;

		/// <summary>Clicks in the world mark the corners of an area.</summary>
		public static bool SelectionMode;
		/// <summary>The next <c>.copy</c> takes the marked area.</summary>
		public static bool CopyMode;
		/// <summary>Clicks in the world place the copy with its top-left corner at the mouse.</summary>
		public static bool PasteMode;

		/// <summary>Frames after a paste is armed before a click places it, so the click that armed it doesn't.</summary>
		public static int PasteDelay = 15;
		public static int PasteDelayCounter;

		/// <summary>Stops running pastes and undos, and running fills and erases.</summary>
		public static volatile bool CancelPaste;
		public static volatile bool CancelAction;
		/// <summary>Pastes placing right now.</summary>
		public static int ConcurrentPastes;

		public static volatile bool OpeningTEDITSchematic;
		public static volatile bool SavingTEDITSchematic;
		public static volatile bool CopyingFromFillOrDelMode;
		public static volatile bool ConvertingToSchematic;

		/// <summary>Size and position shown beside the area and the paste.</summary>
		[Setting("SelectionModeInfo")]
		public static bool SelectionModeInfo;
		/// <summary>On a server, placed tiles are sent as areas rather than one by one.</summary>
		[Setting("SelectionTileSyncingMode", Remembered = true)]
		public static bool SelectionTileSyncingMode;
		/// <summary>Settings marked as remembered come back next time.</summary>
		[Setting("RememberEnabled")]
		public static bool RememberEnabled;

		/// <summary>A first corner is marked and the second is awaited.</summary>
		private static bool _secondCorner;
		private static bool _marked;

		public static int Width => Math.Abs(SelectionA.X - SelectionB.X) + 1;
		public static int Height => Math.Abs(SelectionA.Y - SelectionB.Y) + 1;

		/// <summary>The tile under the mouse.</summary>
		public static Point MouseTile => new Point((int)((Main.mouseX + Main.screenPosition.X) / 16f), (int)((Main.mouseY + Main.screenPosition.Y) / 16f));

		/// <summary>
		/// .copy: with an area marked it takes its tiles and arms the paste; otherwise it starts marking
		/// (two clicks in the world), and the next .copy takes the area.
		/// </summary>
		public static void CopyCommand(CommandContext command)
		{
			if (Main.gameMenu)
			{
				ClientChat.Error("Join a world first.");
				return;
			}
			if (SelectionMode && _marked && !_secondCorner)
			{
				Copy();
				ClientChat.Info($"Copied {SchematicSizeX}x{SchematicSizeY}. Left click in the world to paste it; Ctrl+Z undoes a paste.");
				return;
			}
			BrushState.DisableBrushes();
			PixelArt.DrawPhotoMode = false;
			PasteMode = false;
			SelectionMode = true;
			CopyMode = true;
			_marked = _secondCorner = false;
			ClientChat.Info("Left click two corners in the world, then .copy again.");
		}

		/// <summary>.save [name]: writes the marked area, or the copy, as a .TEditSch (named: into the Schematics folder).</summary>
		public static void SaveCommand(CommandContext command)
		{
			string name = command.Rest.Trim().Trim('"');
			if (name.Length > 0)
				SchematicFiles.ForcedDialogPath = Path.IsPathRooted(name) ? name : Path.Combine(Main.SavePath, "Schematics", name);
			SchematicFiles.Save();
		}

		/// <summary>Takes the marked area's tiles as the copy and arms the paste.</summary>
		public static void Copy()
		{
			int x0 = Math.Min(SelectionA.X, SelectionB.X), y0 = Math.Min(SelectionA.Y, SelectionB.Y);
			int w = Width, h = Height;
			var tiles = new List<TileCopy>(w * h);
			for (int x = x0; x < x0 + w; x++)
				for (int y = y0; y < y0 + h; y++)
					tiles.Add(WorldGen.InWorld(x, y, 0) ? new TileCopy(Main.tile[x, y]) : new TileCopy());
			CopiedTiles = tiles;
			SchematicSizeX = w;
			SchematicSizeY = h;
			CopyStartA = SelectionA;
			CopyStartB = SelectionB;
			SelectionMode = CopyMode = false;
			PasteMode = true;
			PasteDelayCounter = PasteDelay;
		}

		/// <summary>Every update in a world: corner clicks, paste clicks and Ctrl+Z.</summary>
		public static void Update()
		{
			if (Main.gameMenu)
			{
				SelectionMode = PasteMode = false;
				return;
			}
			if (PasteDelayCounter > 0)
				PasteDelayCounter--;
			if (Main.drawingPlayerChat || InputState.TildeTerminal || InputState.PlayerInputWritingText())
				return;
			bool ctrl = Main.keyState.IsKeyDown(Keys.LeftControl) || Main.keyState.IsKeyDown(Keys.RightControl);
			if (ctrl && Main.keyState.IsKeyDown(Keys.Z) && !Main.oldKeyState.IsKeyDown(Keys.Z))
				PasteUndo.UndoLastPaste();
			bool click = Main.mouseLeft && Main.mouseLeftRelease && !Main.LocalPlayer.mouseInterface;
			if (!click)
				return;
			Point at = MouseTile;
			if (SelectionMode)
			{
				if (!_secondCorner)
				{
					SelectionA = SelectionB = at;
					_secondCorner = true;
					_marked = true;
				}
				else
				{
					SelectionB = at;
					_secondCorner = false;
					ClientChat.Info($"Selected {Width}x{Height} from X: {Math.Min(SelectionA.X, SelectionB.X)}, Y: {Math.Min(SelectionA.Y, SelectionB.Y)}.");
				}
			}
			else if (PasteMode && PasteDelayCounter <= 0)
			{
				PasteEngine.Paste(at);
				PasteDelayCounter = PasteDelay;
			}
		}

		/// <summary>Outlines the marked area, and the paste's place under the mouse.</summary>
		public static void Draw(SpriteBatch sb)
		{
			if (Main.gameMenu)
				return;
			if (SelectionMode && _marked)
			{
				Point b = _secondCorner ? MouseTile : SelectionB;
				Outline(sb, new Rectangle(Math.Min(SelectionA.X, b.X), Math.Min(SelectionA.Y, b.Y), Math.Abs(SelectionA.X - b.X) + 1, Math.Abs(SelectionA.Y - b.Y) + 1), new Color(90, 200, 255));
			}
			else if (PasteMode && SchematicSizeX > 0)
			{
				Point at = MouseTile;
				Outline(sb, new Rectangle(at.X, at.Y, SchematicSizeX, SchematicSizeY), new Color(120, 230, 120));
			}
		}

		private static void Outline(SpriteBatch sb, Rectangle tiles, Color color)
		{
			var r = new Rectangle((int)(tiles.X * 16 - Main.screenPosition.X), (int)(tiles.Y * 16 - Main.screenPosition.Y), tiles.Width * 16, tiles.Height * 16);
			Texture2D px = TextureAssets.MagicPixel.Value;
			sb.Draw(px, new Rectangle(r.X, r.Y, r.Width, 2), color);
			sb.Draw(px, new Rectangle(r.X, r.Bottom - 2, r.Width, 2), color);
			sb.Draw(px, new Rectangle(r.X, r.Y, 2, r.Height), color);
			sb.Draw(px, new Rectangle(r.Right - 2, r.Y, 2, r.Height), color);
			if (SelectionModeInfo)
				Utils.DrawBorderString(sb, $"{tiles.Width}x{tiles.Height}  X: {tiles.X} Y: {tiles.Y}", new Vector2(r.X, r.Y - 22), color);
		}
	}
}
