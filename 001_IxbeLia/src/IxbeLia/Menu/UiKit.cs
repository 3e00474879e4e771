/*
 * Immediate-mode menu widgets that are drawn and hit-tested in the same call on every frame.
 * Buttons record the key of the hovered widget, and EndFrame must run once after all widgets are
 * drawn so that the hover sound fires only when that key changes. Button, Toggle and Text pass
 * strings through L10n.T. Portrait temporarily swaps the sprite batch state and the player's held
 * item, then restores both.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Graphics;
using Terraria;
using Terraria.Audio;
using Terraria.ID;
using Terraria.GameContent;
using Terraria.UI.Chat;
using IxbeLia.Core;
using IxbeLia.Languages;

namespace IxbeLia.Menu;

public static class UiKit
{
	/// <summary>
	/// _hovered is the key of the button under the cursor this frame, and _lastHovered is the key
	/// from the previous frame.
	/// </summary>
	private static string _hovered, _lastHovered;

	// Play the button-hover sound once for whichever button is under the cursor,
	// rather than each button playing its own on mouse-over.
	public static void EndFrame()
	{
		// Leaving every button resets the key to null, so re-entering the same button plays the
		// sound again.
		if (_hovered != null && _hovered != _lastHovered)
			SoundEngine.PlaySound(SoundID.MenuTick);
		_lastHovered = _hovered;
		_hovered = null;
	}

	public static DynamicSpriteFont Font => FontAssets.MouseText.Value;
	public static Point Mouse => new Point(Main.mouseX, Main.mouseY);
	public static bool Clicked => Main.mouseLeft && Main.mouseLeftRelease;

	public static readonly Color Blue = new Color(63, 82, 151);
	public static readonly Color Green = new Color(56, 128, 84);
	public static readonly Color Purple = new Color(96, 82, 170);
	public static readonly Color Red = new Color(150, 58, 58);
	public static readonly Color Amber = new Color(150, 115, 50);
	public static readonly Color Muted = new Color(154, 167, 190);

	public static bool Button(SpriteBatch sb, Rectangle r, string label, Color color, bool enabled = true, string tooltip = null)
	{
		bool hover = enabled && r.Contains(Mouse);
		// This checks the raw rectangle rather than hover, so disabled buttons still block world
		// clicks and still show their tooltip.
		if (r.Contains(Mouse))
		{
			Main.LocalPlayer.mouseInterface = true;
			if (tooltip != null)
				Main.instance.MouseText(L10n.T(tooltip));
		}
		if (hover)
			_hovered = label + r;
		// A disabled button is dimmed to 45%, and a hovered one is blended 20% toward white.
		Color c = enabled ? hover ? Color.Lerp(color, Color.White, 0.2f) : color : color * 0.45f;
		Utils.DrawInvBG(sb, r, c * 0.95f);
		if (hover)
			Utils.DrawInvBG(sb, r, new Color(255, 231, 69) * 0.12f);
		Text(sb, label, r.Center.X, r.Center.Y, enabled ? hover ? Color.White : new Color(225, 230, 240) : Muted, 0.85f, r.Width - 10, true);
		if (hover && Clicked)
		{
			// Clearing the release flag makes Clicked false for any later button this frame, so
			// one click fires at most one button.
			Main.mouseLeftRelease = false;
			SoundEngine.PlaySound(SoundID.MenuTick);
			return true;
		}
		return false;
	}

	public static bool Toggle(SpriteBatch sb, Rectangle r, string label, bool value, string tooltip = null) =>
		Button(sb, r, L10n.T(label) + L10n.T(value ? ": on" : ": off"), value ? Green : new Color(70, 76, 105), true, tooltip);

	public static float Measure(string text, float scale) =>
		ChatManager.GetStringSize(Font, L10n.T(text) ?? "", new Vector2(scale), -1f).X;

	public static void Text(SpriteBatch sb, string text, float x, float centerY, Color color, float scale, float maxWidth = 0f, bool centered = false)
	{
		if (string.IsNullOrEmpty(text))
			return;
		text = L10n.T(text);
		float width = ChatManager.GetStringSize(Font, text, new Vector2(scale), -1f).X;
		// A text 200 wide with a maxWidth of 100 has its scale halved, so it fits exactly.
		if (maxWidth > 0 && width > maxWidth)
		{
			scale *= maxWidth / width;
			width = maxWidth;
		}
		// The string is measured again so the height matches the reduced scale.
		Vector2 size = ChatManager.GetStringSize(Font, text, new Vector2(scale), -1f);
		Vector2 pos = new Vector2(centered ? x - width / 2 : x, centerY - size.Y / 2 + 4 * scale);
		Terraria.UI.Chat.ChatManager.DrawColorCodedStringWithShadow(sb, Font, text, pos, color, 0f, Vector2.Zero, new Vector2(scale), -1f, 1.5f);
	}

	public static void Panel(SpriteBatch sb, Rectangle r, Color color) => Utils.DrawInvBG(sb, r, color);

	// Inventory character preview. bellatroAlwaysLit makes it render at full brightness regardless of the
	// position / in-game lighting it is drawn at. The player temporarily shows no item, and the render state is
	// restored afterwards.
	public static void Portrait(SpriteBatch sb, Player player, Rectangle box, float scale, Color background)
	{
		if (background.A > 0)
			Utils.DrawInvBG(sb, box, background);
		if (player == null)
			return;
		// held stays null until the item is swapped out, so finally only restores the item if the
		// swap actually happened.
		int slot = 0;
		Item held = null;
		try
		{
			player.bellatroAlwaysLit = true; // render at full brightness regardless of the position / lighting
			player.socialIgnoreLight = true;
			player.direction = 1;
			player.gravDir = 1f;
			player.ResetEffects();
			player.ResetVisibleAccessories();
			player.UpdateMiscCounter();
			player.UpdateDyes();
			player.PlayerFrame();
			// frame 0 is the static forward pose
			player.bodyFrame.Y = player.legFrame.Y = player.headFrame.Y = 0;
			player.bellatroAlwaysLit = true; // keep it at full brightness after every per-frame update
			slot = player.selectedItem;
			held = player.inventory[slot];
			player.inventory[slot] = new Item();
			sb.End();
			// The batch is restarted in Immediate mode with point sampling for the player draw.
			sb.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Main.UIScaleMatrix);
			Vector2 pos = new Vector2(box.Center.X - player.width / 2f, box.Center.Y + player.height * scale / 2f - player.height);
			// Adding Main.screenPosition turns the screen point into the world position the
			// renderer draws from.
			Main.PlayerRenderer.DrawPlayer(Main.Camera, player, pos + Main.screenPosition, 0f, Vector2.Zero, 0f, scale);
			player.inventory[slot] = held;
		}
		catch (System.Exception e)
		{
			ClientLog.LogException(e);
		}
		finally
		{
			if (held != null)
				player.inventory[slot] = held;
			// This runs even after an exception, so the caller always gets back a Deferred batch
			// it can keep drawing with.
			sb.End();
			sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, Main.SamplerStateForCursor, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Main.UIScaleMatrix);
		}
	}

	public static string Summary(Player p)
	{
		// Difficulty 1 to 3 map to the named modes, and any other value shows as Classic.
		string diff = p.difficulty switch { 1 => "Mediumcore", 2 => "Hardcore", 3 => "Journey", _ => "Classic" };
		return $"{diff}  [c/FF6E6E:{p.statLifeMax} life]  [c/6E96FF:{p.statManaMax} mana]";
	}
}
