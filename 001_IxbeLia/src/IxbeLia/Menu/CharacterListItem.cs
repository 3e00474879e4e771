/*
 * Builds one row of a player list, drawing a private Player copy of a Main.player slot as a
 * portrait with name, life and mana, difficulty and index panels. The constructor clamps the slot
 * to 0–255, and slot 255 is drawn as the server while Main.netMode is 1. Each draw recopies the
 * slot into OurPlayer, recolours the row, and shows or hides the golden outline, spectate tick
 * button and client icon by moving them out of view with a huge top margin. Clicks go to Spectate
 * for teleporting and spectating, and to CharacterWindow or InventoryViewer for the row itself,
 * while Update supplies the hover tooltips.
 */
using IxbeLia.Community;
using IxbeLia.Languages;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content;
using System.Runtime.CompilerServices;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.GameContent.UI.Elements;
using Terraria.GameInput;
using Terraria.Localization;
using Terraria.UI;

namespace IxbeLia.Menu
{
	public class CharacterListItem : UIPanel
	{
		/// <summary>
		/// Every show/hide in this class sets a child's MarginTop to this value, which pushes the
		/// child far outside the row, or back to 0 to show it.
		/// </summary>
		private const float Hidden = 100000000f;
		/// <summary>
		/// A separate Player that the portrait draws, filled field by field from
		/// Main.player[PlayerIndex] by CloneFromIndex.
		/// </summary>
		public Player OurPlayer;
		private readonly Asset<Texture2D> _dividerTexture;
		private readonly Asset<Texture2D> _innerPanelTexture;
		private readonly UICharacter _playerPanel;
		private readonly UIImageButton _spectateButton;
		private readonly UIImage _clientIcon;
		public int PlayerIndex;
		private readonly UIElement _goldenOutline;
		private readonly UIElement _specOn;

		/// <summary>
		/// Icons DrawSelf picks by IxbeLiaKind; each property calls Assets.Request again on every
		/// read.
		/// </summary>
		private static Asset<Texture2D> StatueIcon => Main.Assets.Request<Texture2D>("Images/Item_" + 2737, AssetRequestMode.ImmediateLoad);
		private static Asset<Texture2D> BellatroStatue => Main.Assets.Request<Texture2D>("Images/Item_" + 2720, AssetRequestMode.ImmediateLoad);
		private static Asset<Texture2D> TerraAngelStatue => Main.Assets.Request<Texture2D>("Images/Item_" + 2731, AssetRequestMode.ImmediateLoad);

		/// <summary>
		/// With any other netMode, slot 255 is handled like an ordinary player slot, including its
		/// active flag.
		/// </summary>
		private bool IsServerSlot => PlayerIndex == 255 && Main.netMode == 1;

		// The server slot always counts as active.
		public bool IsActive => Main.player[PlayerIndex].active || IsServerSlot;

		// IxbeLiaKind last shown, so the icon is only rebuilt on change.
		private int _shownKind = IxbeLiaUser.KindZMod;

		public CharacterListItem(int index)
		{
			BackgroundColor = new Color(63, 82, 151) * 0.7f;
			BorderColor = new Color(89, 116, 213) * 0.7f;
			_dividerTexture = Main.Assets.Request<Texture2D>("Images/UI/Divider", AssetRequestMode.ImmediateLoad);
			_innerPanelTexture = Main.Assets.Request<Texture2D>("Images/UI/InnerPanelBackground", AssetRequestMode.ImmediateLoad);
			Height.Set(70f, 0f);
			Width.Set(0f, 1f);
			SetPadding(6f);
			// Out-of-range slots fall back to 0, so every Main.player[PlayerIndex] lookup in this
			// class stays inside the array.
			if (index < 0 || index > 255)
			{
				index = 0;
			}
			OurPlayer = new Player();
			PlayerIndex = index;
			// OurPlayer is filled before the portrait is built from it and before
			// UpdateBackgroundColor reads IsActive.
			CloneFromIndex();
			UpdateBackgroundColor();
			// Starts hidden; DrawSelf shows it on other players' rows. The tick child ignores the
			// mouse, so clicks on it reach the button: left click spectates, right click also asks
			// for the inventory.
			var specButton = new UIImageButton(Main.Assets.Request<Texture2D>("Images/Inventory_Tick_Off", AssetRequestMode.ImmediateLoad))
			{
				VAlign = 0.075f,
				HAlign = 0.995f,
				MarginTop = Hidden,
			};
			var specOn = new UIImage(Main.Assets.Request<Texture2D>("Images/Inventory_Tick_On", AssetRequestMode.ImmediateLoad))
			{IgnoresMouseInteraction = true};
			_specOn = specOn;
			specButton.Append(_specOn);
			specButton.OnLeftClick += (_, _) => SpectatePlayer(false);
			specButton.OnRightClick += (_, _) => SpectatePlayer(true);
			_spectateButton = specButton;
			Append(specButton);
			// Starts hidden; DrawSelf shows it once the slot reports a known IxbeLiaKind and swaps
			// the image when the kind changes.
			var clientIcon = new UIImage(StatueIcon)
			{
				ImageScale = 0.75f,
				VAlign = -0.3f,
				HAlign = 0.965f,
				MarginTop = Hidden,
			};
			clientIcon.Color = Color.Lerp(Color.White, Color.LightCyan, 0.5f);
			_clientIcon = clientIcon;
			Append(clientIcon);
			_playerPanel = new UICharacter(OurPlayer, false, true, 1f, false);
			_playerPanel.Left.Set(4f, 0f);
			_goldenOutline = new UIImage(Main.Assets.Request<Texture2D>("Images/UI/IconCompletion", AssetRequestMode.ImmediateLoad))
			{
				HAlign = 0.5f,
				VAlign = 0.5f,
				Top = new StyleDimension(-10f, 0f),
				Left = new StyleDimension(-3f, 0f),
				IgnoresMouseInteraction = true,
			};
			_playerPanel.Append(_goldenOutline);
			// Teleports only to other, active, non-255 slots, and only on the frame the left
			// button is released.
			_playerPanel.OnLeftClick += delegate (UIMouseEvent _, UIElement _)
			{
				if (IsActive && PlayerIndex != Main.myPlayer && PlayerInput.Triggers.JustReleased.MouseLeft && PlayerIndex != 255)
				{
					Spectate.TeleportToPlayer(PlayerIndex);
				}
			};
			// Initial state only; DrawSelf recomputes the outline's margin on every draw.
			_goldenOutline.MarginTop = PlayerIndex == Main.myPlayer ? 0f : Hidden;
			Append(_playerPanel);
			// Handler for a click on the whole row; OpenInvView filters out clicks that land on
			// the portrait or the spectate button.
			OnLeftClick += OpenInvView;
		}

		/// <summary>
		/// DrawSelf already recopies on every draw, so this only matters for callers that need
		/// OurPlayer current outside drawing.
		/// </summary>
		internal void Refresh()
		{
			CloneFromIndex();
		}

		internal string NamePrefix => GetNamePrefix();

		private void CloneFromIndex()
		{
			var otherPlayer = Main.player[PlayerIndex];
			if (!IsServerSlot)
			{
				OurPlayer.name = otherPlayer.name;
				OurPlayer.joining = otherPlayer.joining;
				OurPlayer.spawned = otherPlayer.spawned;
				OurPlayer.team = otherPlayer.team;
				OurPlayer.hostile = otherPlayer.hostile;
				OurPlayer.difficulty = otherPlayer.difficulty;
				OurPlayer.statLife = otherPlayer.statLife;
				OurPlayer.statMana = otherPlayer.statMana;
				OurPlayer.statLifeMax = otherPlayer.statLifeMax;
				OurPlayer.statLifeMax2 = otherPlayer.statLifeMax2;
				OurPlayer.statManaMax = otherPlayer.statManaMax;
				OurPlayer.statManaMax2 = otherPlayer.statManaMax2;
				OurPlayer.skinVariant = otherPlayer.skinVariant;
				OurPlayer.eyeColor = otherPlayer.eyeColor;
				OurPlayer.hairColor = otherPlayer.hairColor;
				OurPlayer.hair = otherPlayer.hair;
				OurPlayer.skinColor = otherPlayer.skinColor;
				OurPlayer.shirtColor = otherPlayer.shirtColor;
				OurPlayer.underShirtColor = otherPlayer.underShirtColor;
				OurPlayer.shoeColor = otherPlayer.shoeColor;
				OurPlayer.pantsColor = otherPlayer.pantsColor;
				OurPlayer.hairDye = otherPlayer.hairDye;
				OurPlayer.hairDyeColor = otherPlayer.hairDyeColor;
				OurPlayer.hairDyeVar = otherPlayer.hairDyeVar;
				// These arrays are assigned by reference, so OurPlayer shares the live player's
				// equipment and dye arrays rather than holding its own copy.
				OurPlayer.armor = otherPlayer.armor;
				OurPlayer.dye = otherPlayer.dye;
				OurPlayer.miscEquips = otherPlayer.miscEquips;
				OurPlayer.miscDyes = otherPlayer.miscDyes;
				OurPlayer.hideMisc = otherPlayer.hideMisc;
				OurPlayer.hideVisibleAccessory = otherPlayer.hideVisibleAccessory;
				OurPlayer.wereWolf = otherPlayer.wereWolf;
				OurPlayer.hideWolf = otherPlayer.hideWolf;
				OurPlayer.forceWerewolf = otherPlayer.forceWerewolf;
				OurPlayer.merman = otherPlayer.merman;
				OurPlayer.hideMerman = otherPlayer.hideMerman;
				OurPlayer.forceMerman = otherPlayer.forceMerman;
				OurPlayer.zone1 = otherPlayer.zone1;
				OurPlayer.zone2 = otherPlayer.zone2;
				OurPlayer.zone3 = otherPlayer.zone3;
				OurPlayer.zone4 = otherPlayer.zone4;
				OurPlayer.zone5 = otherPlayer.zone5;
				OurPlayer.wasDetectedInVanish = otherPlayer.wasDetectedInVanish;
				// A departed slot is drawn untransformed and with zone5 cleared, whatever flags it
				// still holds.
				if (!IsActive)
				{
					OurPlayer.wereWolf = false;
					OurPlayer.hideWolf = false;
					OurPlayer.forceWerewolf = false;
					OurPlayer.merman = false;
					OurPlayer.hideMerman = false;
					OurPlayer.forceMerman = false;
					OurPlayer.zone5 = 0;
				}
				else
				{
					// Forces fixed head, body and legs slots; the merman block runs second, so its
					// values win when both forms apply.
					if ((OurPlayer.wereWolf || OurPlayer.forceWerewolf) && !OurPlayer.hideWolf)
					{
						OurPlayer.legs = 20;
						OurPlayer.body = 21;
						OurPlayer.head = 38;
					}
					if ((OurPlayer.merman || OurPlayer.forceMerman) && !OurPlayer.hideMerman)
					{
						OurPlayer.head = 39;
						OurPlayer.legs = 21;
						OurPlayer.body = 22;
					}
				}
			}
			else
			{
				// Nothing is copied from the server slot; it gets a fixed name and 1000000 life
				// and mana, all filled to maximum.
				OurPlayer.name = "Server";
				OurPlayer.statLifeMax = 1000000;
				OurPlayer.statLifeMax2 = OurPlayer.statLifeMax;
				OurPlayer.statLife = OurPlayer.statLifeMax;
				OurPlayer.statManaMax = 1000000;
				OurPlayer.statManaMax2 = OurPlayer.statManaMax;
				OurPlayer.statMana = OurPlayer.statManaMax;
			}
			// Set on every row, server included, so each portrait faces the same way and stands
			// upright.
			OurPlayer.direction = 1;
			OurPlayer.gravDir = 1f;
			OurPlayer.socialIgnoreLight = true;
			OurPlayer.bellatroAlwaysLit = true;
		}

		/// <summary>
		/// Scales RGB by the tint and alpha by the factor; (44,57,105,178) dimmed by gray 150 at
		/// 0.7 becomes about (26,34,62) with alpha about 124.
		/// </summary>
		private static Color Dim(Color c, Color by, float alpha)
		{
			c = c.MultiplyRGB(by);
			c.A = (byte)(c.A * alpha);
			return c;
		}

		/// <summary>
		/// Server rows get a higher red channel; hovering raises the brightness and opacity factor
		/// from 0.7 to 0.8, and inactive slots are then dimmed with Dim.
		/// </summary>
		private void UpdateBackgroundColor()
		{
			var isServer = IsServerSlot;
			if (!IsMouseHovering)
			{
				BackgroundColor = new Color(isServer ? 138 : 63, 82, 151) * 0.7f;
				BorderColor = new Color(isServer ? 165 : 89, 116, 213) * 0.7f;
				if (!IsActive)
				{
					BackgroundColor = Dim(BackgroundColor, new Color(150, 150, 150), 0.7f);
					BorderColor = Dim(BorderColor, new Color(150, 150, 150), 0.7f);
				}
			}
			else
			{
				BackgroundColor = new Color(isServer ? 156 : 73, 94, 171) * 0.8f;
				BorderColor = new Color(isServer ? 190 : 89, 116, 213) * 0.8f;
				if (!IsActive)
				{
					BackgroundColor = Dim(BackgroundColor, new Color(175, 175, 175), 0.8f);
					BorderColor = Dim(BorderColor, new Color(175, 175, 175), 0.8f);
				}
			}
		}

		/// <summary>
		/// The portrait animates only while the mouse is over the row.
		/// </summary>
		public override void MouseOver(UIMouseEvent evt)
		{
			base.MouseOver(evt);
			_playerPanel.SetAnimated(true);
		}

		public override void MouseOut(UIMouseEvent evt)
		{
			base.MouseOut(evt);
			_playerPanel.SetAnimated(false);
		}

		/// <summary>
		/// Draws a horizontally stretched three-part panel: 8px left cap, the middle 8px column
		/// scaled by (width-16)/8, and an 8px right cap. For width 215 the middle scale is 24.875,
		/// covering 199px, so the panel totals 8+199+8=215px.
		/// </summary>
		private void DrawPanel(SpriteBatch spriteBatch, Vector2 position, float width)
		{
			var color = (!IsActive) ? Color.Gray : (IsServerSlot ? Color.Purple : Color.White);
			var innerPanelTexture = _innerPanelTexture.Value;
			spriteBatch.Draw(innerPanelTexture, position, new Rectangle(0, 0, 8, innerPanelTexture.Height), color);
			spriteBatch.Draw(innerPanelTexture, new Vector2(position.X + 8f, position.Y), new Rectangle(8, 0, 8, innerPanelTexture.Height), color, 0f, Vector2.Zero, new Vector2((width - 16f) / 8f, 1f), SpriteEffects.None, 0f);
			spriteBatch.Draw(innerPanelTexture, new Vector2(position.X + width - 8f, position.Y), new Rectangle(16, 0, 8, innerPanelTexture.Height), color);
		}

		// Actions are ignored for inactive slots.
		private bool CanAct => PlayerIndex != Main.myPlayer && IsActive && PlayerIndex != 255;

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			// The tick shows whenever this slot is the current spectate target, and never for slot
			// 255.
			_specOn.MarginTop = Spectate.SpectatePlayerTarget == PlayerIndex && PlayerIndex != 255 ? 0f : Hidden;
			// The own-row hint appears only while the icon is shown, which DrawSelf signals with a
			// margin of 0.
			if (PlayerIndex == Main.myPlayer && _clientIcon.IsMouseHovering && _clientIcon.MarginTop == 0f)
			{
				Main.instance.MouseText(L10n.T("Other IxbeLia users see you as an IxbeLia user (zMod and vanilla clients never do).\nClick your row to change it."));
			}
			if (CanAct)
			{
				if (_playerPanel.IsMouseHovering)
				{
					Main.instance.MouseText(L10n.T("Left click to teleport to this player."));
				}
				if (_clientIcon.IsMouseHovering && _clientIcon.MarginTop == 0f)
				{
					// Any kind other than the first two named constants is labelled with the third
					// string.
					Main.instance.MouseText(L10n.T(Main.player[PlayerIndex].IxbeLiaKind switch {
						IxbeLiaUser.KindZMod => "zMod User",
						IxbeLiaUser.KindIxbeLia => "IxbeLia User",
						_ => "TerraAngel User",
					}));
				}
				if (_spectateButton.IsMouseHovering)
				{
					// Hovering flips the tick to preview what a click would do: it is shown when
					// not yet spectating and hidden when spectating.
					_specOn.MarginTop = ((Spectate.SpectatePlayerTarget == PlayerIndex) ? Hidden : 0f);
					Main.instance.MouseText(L10n.T((Spectate.SpectatePlayerTarget != PlayerIndex) ? "Left click to spectate this player.\nRight click to see their inventory contents whilst spectating." : "Left/right click to stop spectating this player."));
				}
			}
		}

		/// <summary>
		/// Clicks on the tick button pass through the same CanAct gate as the tooltips.
		/// </summary>
		private void SpectatePlayer(bool withInventory)
		{
			if (CanAct)
			{
				Spectate.ToggleSpectate(PlayerIndex, withInventory);
			}
		}

		/// <summary>
		/// A non-own inactive slot gets only the inactive label, with 'Leftover Data' when a name
		/// is still stored; otherwise the connecting and vanished labels can stack. The own row
		/// never gets a prefix.
		/// </summary>
		private string GetNamePrefix()
		{
			var text = "";
			if (!IsActive && PlayerIndex != Main.myPlayer)
			{
				return (OurPlayer.name.Length > 0) ? "(Inactive - Leftover Data) " : "(Inactive) ";
			}
			if (OurPlayer.joining && PlayerIndex != Main.myPlayer)
			{
				text += "(Connecting) ";
			}
			if (OurPlayer.wasDetectedInVanish && PlayerIndex != Main.myPlayer)
			{
				text += "(Vanished) ";
			}
			return text;
		}

		protected override void DrawSelf(SpriteBatch spriteBatch)
		{
			base.DrawSelf(spriteBatch);
			// The server slot has no client info, so no icon.
			var kind = (IsActive && !IsServerSlot) ? Main.player[PlayerIndex].IxbeLiaKind : IxbeLiaUser.KindUnknown;
			// The own row and slot 255 never show the spectate button, and only the own row gets
			// the golden outline.
			if (PlayerIndex == Main.myPlayer || PlayerIndex == 255)
			{
				_goldenOutline.MarginTop = ((PlayerIndex != Main.myPlayer) ? Hidden : 0f);
				_spectateButton.MarginTop = Hidden;
				// Own row — golden frame plus a statue when running the client.
				_clientIcon.MarginTop = (PlayerIndex == Main.myPlayer && kind != IxbeLiaUser.KindUnknown) ? 0f : Hidden;
				// On the own row the icon is always BellatroStatue; _shownKind only stops SetImage
				// from running again on every frame.
				if (PlayerIndex == Main.myPlayer && kind != IxbeLiaUser.KindUnknown && kind != _shownKind)
				{
					_shownKind = kind;
					_clientIcon.SetImage(BellatroStatue);
				}
			}
			else
			{
				_goldenOutline.MarginTop = Hidden;
				_spectateButton.MarginTop = 0f;
				_clientIcon.MarginTop = kind != IxbeLiaUser.KindUnknown ? 0f : Hidden;
				if (kind != IxbeLiaUser.KindUnknown && kind != _shownKind)
				{
					_shownKind = kind;
					_clientIcon.SetImage(kind switch {
						IxbeLiaUser.KindZMod => StatueIcon,
						IxbeLiaUser.KindIxbeLia => BellatroStatue,
						_ => TerraAngelStatue,
					});
				}
			}
			// Checked after both branches, so an inactive slot hides the button and the icon
			// whatever was chosen above.
			if (!IsActive)
			{
				_spectateButton.MarginTop = Hidden;
				_clientIcon.MarginTop = Hidden;
			}
			var innerDimensions = GetInnerDimensions();
			var dimensions = _playerPanel.GetDimensions();
			var left = dimensions.X + dimensions.Width;
			// Recopied on every draw, so the name, stats and portrait follow the live slot without
			// calls to Refresh.
			CloneFromIndex();
			UpdateBackgroundColor();
			var color = (!IsActive) ? Color.DarkGray : (IsServerSlot ? Color.DeepPink : Color.White);
			var iconColor = IsActive ? Color.White : Color.DarkGray;
			// An active slot with an empty name shows '(No Name)'; an inactive one shows only its
			// prefix.
			var s = GetNamePrefix() + ((OurPlayer.name.Length > 0) ? OurPlayer.name : (IsActive ? "(No Name)" : ""));
			Utils.DrawBorderString(spriteBatch, L10n.T(s), new Vector2(left + 6f, dimensions.Y - 2f), color);
			// The divider runs from the portrait's right edge to the panel's right edge; its
			// horizontal scale is that span divided by 8.
			spriteBatch.Draw(_dividerTexture.Value, new Vector2(left, innerDimensions.Y + 21f), null, color, 0f, Vector2.Zero, new Vector2((GetDimensions().X + GetDimensions().Width - left) / 8f, 1f), SpriteEffects.None, 0f);
			var position = new Vector2(left + 6f, innerDimensions.Y + 29f);
			// Wider when the Chinese culture is active, presumably to fit its localized text.
			var statsWidth = 215f;
			if (GameCulture.FromCultureName(GameCulture.CultureName.Chinese).IsActive)
			{
				statsWidth = 270f;
			}
			var statsAt = position;
			DrawPanel(spriteBatch, statsAt, statsWidth);
			spriteBatch.Draw(TextureAssets.Heart.Value, statsAt + new Vector2(5f, 2f), iconColor);
			statsAt.X += 10f + TextureAssets.Heart.Width();
			// The server slot shows ∞ instead of its 1000000 maximum.
			Utils.DrawBorderString(spriteBatch, L10n.T((IsServerSlot ? "∞" : OurPlayer.statLifeMax2.ToString()) + Language.GetTextValue("GameUI.PlayerLifeMax")), statsAt + new Vector2(0f, 3f), color);
			statsAt.X += 85f;
			spriteBatch.Draw(TextureAssets.Mana.Value, statsAt + new Vector2(5f, 2f), iconColor);
			statsAt.X += 8f + TextureAssets.Mana.Width();
			Utils.DrawBorderString(spriteBatch, L10n.T((IsServerSlot ? "∞" : OurPlayer.statManaMax2.ToString()) + Language.GetTextValue("GameUI.PlayerManaMax")), statsAt + new Vector2(0f, 3f), color);
			position.X += statsWidth + 5f;
			var difficultyAt = position;
			var width = 140f;
			if (GameCulture.FromCultureName(GameCulture.CultureName.Chinese).IsActive)
			{
				width = 80f;
			}
			else if (GameCulture.FromCultureName(GameCulture.CultureName.Russian).IsActive)
			{
				width = 160f;
			}
			DrawPanel(spriteBatch, difficultyAt, width);
			var difficultyText = "";
			var baseColor = Color.White;
			// Only difficulties 0–3 are mapped; any other value leaves empty text in white.
			switch (OurPlayer.difficulty)
			{
				case 0:
					difficultyText = Language.GetTextValue("UI.Softcore");
					break;
				case 1:
					difficultyText = Language.GetTextValue("UI.Mediumcore");
					baseColor = Main.mcColor;
					break;
				case 2:
					difficultyText = Language.GetTextValue("UI.Hardcore");
					baseColor = Main.hcColor;
					break;
				case 3:
					difficultyText = Language.GetTextValue("UI.Creative");
					baseColor = Main.creativeModeColor;
					break;
			}
			// Overrides whatever difficulty label the server slot's Player holds.
			if (IsServerSlot)
			{
				difficultyText = "Operator";
				baseColor = Color.Purple;
			}
			if (!IsActive)
			{
				baseColor = baseColor.MultiplyRGB(Color.DarkGray);
			}
			// Centres the label in the panel: width 140 with text 60px wide gives an x offset of
			// 70-30=40.
			difficultyAt += new Vector2(width * 0.5f - FontAssets.MouseText.Value.MeasureString(L10n.T(difficultyText)).X * 0.5f, 3f);
			Utils.DrawBorderString(spriteBatch, L10n.T(difficultyText), difficultyAt, baseColor);
			position.X += width + 5f;
			var pos = position;
			// The index panel takes whatever width is left up to the inner right edge.
			var indexWidth = innerDimensions.X + innerDimensions.Width - pos.X;
			DrawPanel(spriteBatch, pos, indexWidth);
			var text = "Index " + PlayerIndex;
			pos += new Vector2(indexWidth * 0.5f - FontAssets.MouseText.Value.MeasureString(L10n.T(text)).X * 0.5f, 3f);
			Utils.DrawBorderString(spriteBatch, L10n.T(text), pos, color);
		}

		private void OpenInvView(UIMouseEvent evt, UIElement element)
		{
			// Needs a stored name, a click outside the portrait and spectate button, and a slot
			// below 255; activity is not checked, so a leftover inactive row with a name still
			// opens. The own row opens CharacterWindow, other rows play a sound and open
			// InventoryViewer.
			if (OurPlayer.name != "" && !_playerPanel.IsMouseHovering && !_spectateButton.IsMouseHovering && PlayerIndex < 255)
			{
				if (PlayerIndex == Main.myPlayer)
				{
					CharacterWindow.Open();
				}
				else
				{
					SoundEngine.PlaySound(10, -1, -1, 1, 1f, 0f);
					InventoryViewer.Open(PlayerIndex);
				}
			}
		}
	}
}
