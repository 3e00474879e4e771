using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content;
using Terraria.Audio;
using Terraria.GameContent.UI.Elements;
using Terraria.GameInput;
using Terraria.ID;
using Terraria.Localization;
using Terraria.Net;
using Terraria.Social;
using Terraria.UI;
using Terraria.UI.Gamepad;

namespace Terraria.GameContent.UI.States
{
	/// <summary>
	/// Host options screen. The option rows are rebuilt from the current server mode on every
	/// update. The back button and the gamepad back command both return to the multiplayer lobby
	/// menu.
	/// </summary>
	public class UIMultiplayerHostOptions : UIState, IHaveBackButtonCommand
	{
		private UITextPanel<LocalizedText> _hostButton;
		private UITextPanel<LocalizedText> _backButton;
		private UICharacterNameButton _steamNeworkingButton;
		private UICharacterNameButton _inviteOnlyButton;
		private UICharacterNameButton _friendOfFirendsButton;
		private UICharacterNameButton _passwordButton;
		private UIPanel _worldBacking;
		private UIImage _worldDivider;
		private UIText _worldName;
		private UIElement _worldIcon;
		private float _worldIconHeight;
		private UIPanel _worldModeBacking;
		private UIPanel _worldSizeBacking;
		private UIText _worldMode;
		private UIText _worldSize;
		private Asset<Texture2D> _dividerTexture;
		private Asset<Texture2D> _innerPanelTexture;
		private UITextPanel<LocalizedText> _title;
		private UIPanel _container;
		private UIElement _outerContainer;
		/// <summary>
		/// State for the animated icon on zenith worlds: the ticks spent on the current frame, the
		/// row (0–15) and the column (0–6) of a 7×16 sheet.
		/// </summary>
		protected int _glitchFrameCounter;
		protected int _glitchFrame;
		protected int _glitchVariation;
		/// <summary>
		/// Gamepad link point ids. SetupGamepadPoints and OnActivate use the literal values, so
		/// they must stay in step with these.
		/// </summary>
		private const int PlatformMPButtonIndex = 3000;
		private const int AllowedUsersButtonIndex = 3001;
		private const int FriendsButtonIndex = 3002;
		private const int PasswordButtonIndex = 3003;
		private const int BackButtonIndex = 3004;
		private const int PlayButtonIndex = 3005;
		/// <summary>
		/// The rows currently appended to _container. RefreshOptions fills refreshPanelOptions with
		/// the rows that should be shown.
		/// </summary>
		private List<UIElement> panelOptions = new List<UIElement>();
		private List<UIElement> refreshPanelOptions = new List<UIElement>();
		private void UpdatePanelOptionsPositioning()
		{
			// Only the row count is compared. The first update always rebuilds, because
			// panelOptions starts empty and refreshPanelOptions always holds at least the password
			// row.
			if (this.panelOptions.Count == this.refreshPanelOptions.Count)
			{
				return;
			}
			this.panelOptions.Clear();
			this.panelOptions.AddRange(this.refreshPanelOptions);
			// RemoveAllChildren also drops the world header, so its parts are appended again first
			// to keep them drawn underneath.
			this._container.RemoveAllChildren();
			this._container.Append(this._worldBacking);
			this._container.Append(this._worldIcon);
			this._container.Append(this._worldDivider);
			this._container.Append(this._worldName);
			this._container.Append(this._worldModeBacking);
			this._container.Append(this._worldSizeBacking);
			// Matches the accumulatedHeight left by AddWorldHeader (12 + backing height + 4). Rows
			// are then stacked 44 px apart, whatever layout OnInitialize gave them.
			float num = 12f + this._worldBacking.Height.Pixels + 4f;
			for (int i = 0; i < this.panelOptions.Count; i++)
			{
				this.panelOptions[i].Top = StyleDimension.FromPixels(num);
				this._container.Append(this.panelOptions[i]);
				num += 44f;
			}
			this._container.Recalculate();
			// The outer height is derived from the rows. For example, a 64 px backing with two
			// rows gives num = 12 + 64 + 4 + 88 = 168, so the outer element is 290 px. The inner
			// panel is 110 px shorter, which leaves room for the back and play buttons.
			this._outerContainer.Height.Pixels = 122f + num;
			this._outerContainer.Recalculate();
		}

		private void RefreshOptions()
		{
			this.refreshPanelOptions.Clear();
			// Without a social network only the password row is shown, and the text widths are not
			// recomputed.
			if (SocialAPI.Network == null)
			{
				this.refreshPanelOptions.Add(this._passwordButton);
			}
			else
			{
				bool flag = (Main.MenuServerMode & ServerMode.Lobby) != 0;
				this._steamNeworkingButton.SetContents(this.GetEnabledString(flag));
				this.refreshPanelOptions.Add(this._steamNeworkingButton);
				if (flag)
				{
					// True means invite-only. The same flag also switches the third row's title
					// between "friends can invite" and "friends of friends".
					bool num = (Main.MenuServerMode & ServerMode.FriendsCanJoin) == 0;
					this._inviteOnlyButton.SetContents(Language.GetTextValue(num ? "UI.HostOptionsAllowedUsers_InviteOnly" : "UI.HostOptionsAllowedUsers_Friends"));
					this.refreshPanelOptions.Add(this._inviteOnlyButton);
					this._friendOfFirendsButton.TitleValue.SetText(Language.GetTextValue(num ? "UI.HostOptionsFriendsCanInvite" : "UI.HostOptionsFriendsOfFriends"));
					bool flag2 = (Main.MenuServerMode & ServerMode.FriendsOfFriends) != 0;
					this._friendOfFirendsButton.SetContents(this.GetEnabledString(flag2));
					this.refreshPanelOptions.Add(this._friendOfFirendsButton);
				}
				this.refreshPanelOptions.Add(this._passwordButton);
				this.RefreshTextWidths();
			}
			this.UpdatePanelOptionsPositioning();
		}

		private void RefreshTextWidths()
		{
			this._steamNeworkingButton.TitleValue.Recalculate();
			// The value text is right-aligned (TextOriginX = 1), so the width of "full width minus
			// its left offset minus 12" makes it end 12 px from the right edge.
			this._steamNeworkingButton.TextValue.Width = StyleDimension.FromPixelsAndPercent((0f - this._steamNeworkingButton.TextValue.Left.Pixels) - 12f, 1f);
			this._steamNeworkingButton.TextValue.Recalculate();
			this._inviteOnlyButton.TitleValue.Recalculate();
			this._inviteOnlyButton.TextValue.Width = StyleDimension.FromPixelsAndPercent((0f - this._inviteOnlyButton.TextValue.Left.Pixels) - 12f, 1f);
			this._inviteOnlyButton.TextValue.Recalculate();
			this._friendOfFirendsButton.TitleValue.Recalculate();
			this._friendOfFirendsButton.TextValue.Width = StyleDimension.FromPixelsAndPercent((0f - this._friendOfFirendsButton.TextValue.Left.Pixels) - 12f, 1f);
			this._friendOfFirendsButton.TextValue.Recalculate();
			this._passwordButton.TitleValue.Recalculate();
			this._passwordButton.TextValue.Width = StyleDimension.FromPixelsAndPercent((0f - this._passwordButton.TextValue.Left.Pixels) - 12f, 1f);
			this._passwordButton.TextValue.Recalculate();
		}

		private string GetEnabledString(bool enabled)
		{
			return Language.GetTextValue(enabled ? "GameUI.Enabled" : "GameUI.Disabled");
		}

		/// <summary>
		/// Returns one icon per seed flag, in a fixed order, for the cycling image. The plain world
		/// icon is used only when no seed flag is set.
		/// </summary>
		protected List<Asset<Texture2D>> GetIcons()
		{
			List<Asset<Texture2D>> list = new List<Asset<Texture2D>>();
			if (Main.ActiveWorldFileData.DrunkWorld)
			{
				// Drunk worlds have a combined evil icon, so the corruption/crimson prefix is not
				// added.
				list.Add(GetSeedIcon("CorruptionCrimson", evilVariants: false));
			}
			if (Main.ActiveWorldFileData.ForTheWorthy)
			{
				list.Add(GetSeedIcon("FTW"));
			}
			if (Main.ActiveWorldFileData.NotTheBees)
			{
				list.Add(GetSeedIcon("NotTheBees"));
			}
			if (Main.ActiveWorldFileData.Anniversary)
			{
				list.Add(GetSeedIcon("Anniversary"));
			}
			if (Main.ActiveWorldFileData.DontStarve)
			{
				list.Add(GetSeedIcon("DontStarve"));
			}
			if (Main.ActiveWorldFileData.RemixWorld)
			{
				list.Add(GetSeedIcon("Remix"));
			}
			if (Main.ActiveWorldFileData.NoTrapsWorld)
			{
				list.Add(GetSeedIcon("Traps"));
			}
			if (Main.ActiveWorldFileData.SkyblockWorld)
			{
				list.Add(GetSeedIcon("Skyblock", hardmodeVariants: false, evilVariants: false));
			}
			if (list.Count > 0)
			{
				return list;
			}
			list.Add(GetSeedIcon("", hardmodeVariants: true));
			return list;
		}

		/// <summary>
		/// Builds the asset path from the optional "Hallow" prefix, the evil prefix and the seed
		/// name. For example, a hardmode corruption world with NotTheBees gives
		/// "Images/UI/IconHallowCorruptionNotTheBees". ImmediateLoad blocks until the texture is
		/// loaded.
		/// </summary>
		private static Asset<Texture2D> GetSeedIcon(string seed, bool hardmodeVariants = true, bool evilVariants = true)
		{
			string text = "Images/UI/Icon";
			if (hardmodeVariants)
			{
				text += (Main.ActiveWorldFileData.IsHardMode ? "Hallow" : "");
			}
			if (evilVariants)
			{
				text += (Main.ActiveWorldFileData.HasCorruption ? "Corruption" : "Crimson");
			}
			text += seed;
			return Main.Assets.Request<Texture2D>(text, AssetRequestMode.ImmediateLoad);
		}

		/// <summary>
		/// Hooked only on the UIImageFramed made by GetIconElement, so the cast below relies on
		/// that. Frame 0 is held for 15–120 ticks and every other frame for 3.
		/// </summary>
		private void UpdateGlitchAnimation(UIElement affectedElement)
		{
			int next = 3;
			int next2 = 3;
			if (_glitchFrame == 0)
			{
				next = 15;
				next2 = 120;
			}
			// The threshold is drawn again on every tick rather than once per frame, so the hold
			// on frame 0 is usually shorter than a single 15–120 draw would suggest. Next's upper
			// bound is exclusive, hence the + 1.
			if (++_glitchFrameCounter >= Main.rand.Next(next, next2 + 1))
			{
				_glitchFrameCounter = 0;
				_glitchFrame = (_glitchFrame + 1) % 16;
				// At rows 4, 8 and 12 there is a 1 in 3 chance of switching to a random one of the
				// 7 columns.
				if ((_glitchFrame == 4 || _glitchFrame == 8 || _glitchFrame == 12) && Main.rand.Next(3) == 0)
				{
					_glitchVariation = Main.rand.Next(7);
				}
			}
			(affectedElement as UIImageFramed).SetFrame(7, 16, _glitchVariation, _glitchFrame);
		}

		/// <summary>
		/// Zenith worlds get the animated 7×16 sheet. All other worlds cycle through the seed
		/// icons. Both are inset 8 px from the left and below accumulatedHeight.
		/// </summary>
		protected UIElement GetIconElement(float accumulatedHeight)
		{
			if (Main.ActiveWorldFileData.ZenithWorld)
			{
				Asset<Texture2D> texture = Main.Assets.Request<Texture2D>("Images/UI/IconEverythingAnimated", AssetRequestMode.ImmediateLoad);
				UIImageFramed uIImageFramed = new UIImageFramed(texture, texture.Frame(7, 16));
				uIImageFramed.Top = new StyleDimension(accumulatedHeight + 8f, 0f);
				uIImageFramed.Left = new StyleDimension(8f, 0f);
				uIImageFramed.OnUpdate += UpdateGlitchAnimation;
				return uIImageFramed;
			}
			return new UICyclingImage(GetIcons())
			{
				Top = new StyleDimension(accumulatedHeight + 8f, 0f),
				Left = new StyleDimension(8f, 0f)
			};
		}

		/// <summary>
		/// Does nothing until AddWorldHeader has run. The replacement reuses the stored height so
		/// it lines up with the backing panel. It is appended last, so it draws over the header.
		/// </summary>
		public void RefreshWorldIcon()
		{
			if (this._worldIcon != null)
			{
				this._worldIcon.Remove();
				this._worldIcon = this.GetIconElement(this._worldIconHeight);
				this._container.Append(this._worldIcon);
			}
		}

		/// <summary>
		/// Lays out the icon, backing, divider, name and the difficulty and size boxes, then
		/// advances accumulatedHeight past the backing. The append order below is the draw order,
		/// so the backing stays behind the icon.
		/// </summary>
		private void AddWorldHeader(UIElement container, ref float accumulatedHeight)
		{
			this._worldIconHeight = accumulatedHeight;
			UIElement uIElement = this.GetIconElement(accumulatedHeight);
			// The backing wraps the icon with an 8 px margin above and below (top − 8, height +
			// 16).
			UIPanel uIPanel = new UIPanel
			{
				HAlign = 0.5f,
				VAlign = 0f,
				Width = StyleDimension.FromPixelsAndPercent(0f, 1f),
				Top = StyleDimension.FromPixels(uIElement.Top.Pixels - 8f),
				Height = StyleDimension.FromPixelsAndPercent(uIElement.Height.Pixels + 16f, 0f),
				IgnoresMouseInteraction = true
			};
			// The divider starts right of the icon, is centred on the icon's mid-height and
			// stretches to 2 px short of the right edge.
			UIImage uIImage = new UIImage(this._dividerTexture)
			{
				ScaleToFit = true,
				HAlign = 0f,
				VAlign = 0f,
				Left = StyleDimension.FromPixelsAndPercent(uIElement.Width.Pixels + uIElement.Left.Pixels, 0f),
				Width = StyleDimension.FromPixelsAndPercent((0f - uIElement.Width.Pixels) - uIElement.Left.Pixels - 2f, 1f),
				Top = StyleDimension.FromPixels(uIElement.Top.Pixels + uIElement.Height.Pixels / 2f - 2f),
				Height = StyleDimension.FromPixels(4f)
			};
			UIText uIText = new UIText(string.Empty)
			{
				HAlign = 0f,
				VAlign = 0f,
				Width = uIImage.Width,
				Height = StyleDimension.FromPixelsAndPercent(64f, 0f),
				Top = StyleDimension.FromPixelsAndPercent(uIElement.Top.Pixels + 4f, 0f),
				Left = StyleDimension.FromPixelsAndPercent(uIElement.Width.Pixels + uIElement.Left.Pixels + 8f, 0f)
			};
			uIText.TextOriginX = 0f;
			// The difficulty box and the size box sit side by side, 8 px below the divider. Each
			// is 140 px wide and half the icon height minus 8 tall.
			UIPanel uIPanel2 = new UIPanel(this._innerPanelTexture, null, 6, 12)
			{
				HAlign = 0f,
				VAlign = 0f,
				Top = StyleDimension.FromPixelsAndPercent(uIImage.Top.Pixels + 8f, 0f),
				Left = StyleDimension.FromPixelsAndPercent(uIElement.Width.Pixels + uIElement.Left.Pixels + 8f, 0f),
				Width = StyleDimension.FromPixels(140f),
				Height = StyleDimension.FromPixels(uIElement.Height.Pixels / 2f - 8f)
			};
			UIText uIText2 = new UIText("", 0.82f)
			{
				HAlign = 0.5f,
				VAlign = 0.5f,
				Width = StyleDimension.FromPercent(1f),
				Height = StyleDimension.FromPercent(1f)
			};
			uIText2.TextOriginY = 0.5f;
			uIPanel2.Append(uIText2);
			UIPanel uIPanel3 = new UIPanel(this._innerPanelTexture, null, 6, 12)
			{
				HAlign = 0f,
				VAlign = 0f,
				Top = StyleDimension.FromPixelsAndPercent(uIImage.Top.Pixels + 8f, 0f),
				Left = StyleDimension.FromPixelsAndPercent(uIPanel2.Width.Pixels + uIPanel2.Left.Pixels + 8f, 0f),
				Width = StyleDimension.FromPixels(140f),
				Height = StyleDimension.FromPixels(uIElement.Height.Pixels / 2f - 8f)
			};
			UIText uIText3 = new UIText("", 0.82f)
			{
				HAlign = 0.5f,
				VAlign = 0.5f,
				Width = StyleDimension.FromPercent(1f),
				Height = StyleDimension.FromPercent(1f)
			};
			uIText3.TextOriginY = 0.5f;
			uIPanel3.Append(uIText3);
			container.Append(uIPanel);
			container.Append(uIElement);
			container.Append(uIImage);
			container.Append(uIText);
			container.Append(uIPanel2);
			container.Append(uIPanel3);
			accumulatedHeight += uIPanel.Height.Pixels + 4f;
			this._worldBacking = uIPanel;
			this._worldIcon = uIElement;
			this._worldDivider = uIImage;
			this._worldName = uIText;
			this._worldModeBacking = uIPanel2;
			this._worldSizeBacking = uIPanel3;
			this._worldSize = uIText3;
			this._worldMode = uIText2;
		}

		public override void OnInitialize()
		{
			this._dividerTexture = Main.Assets.Request<Texture2D>("Images/UI/Divider", AssetRequestMode.ImmediateLoad);
			this._innerPanelTexture = Main.Assets.Request<Texture2D>("Images/UI/InnerPanelBackground", AssetRequestMode.ImmediateLoad);
			// The outer element is 500×326 and starts 220 px down. Its height is replaced by
			// UpdatePanelOptionsPositioning once rows are laid out.
			UIElement uIElement = new UIElement();
			uIElement.Width = StyleDimension.FromPixels(500f);
			uIElement.Top.Set(220f, 0f);
			uIElement.Height.Set(326f, 0f);
			uIElement.HAlign = 0.5f;
			this._outerContainer = uIElement;
			UIPanel uIPanel = new UIPanel();
			uIPanel.Width.Set(0f, 1f);
			uIPanel.Height.Set(-110f, 1f);
			uIPanel.BackgroundColor = new Color(33, 43, 79) * 0.8f;
			uIPanel.SetPadding(8f);
			this._container = uIPanel;
			uIElement.Append(uIPanel);
			UITextPanel<LocalizedText> uITextPanel = new UITextPanel<LocalizedText>(Language.GetText("UI.HostOptionsTitle"), 0.8f, large: true);
			uITextPanel.HAlign = 0.5f;
			// A negative top places the title above the container.
			uITextPanel.Top.Set(-40f, 0f);
			uITextPanel.SetPadding(15f);
			uITextPanel.BackgroundColor = new Color(73, 94, 171);
			this._title = uITextPanel;
			uIElement.Append(uITextPanel);
			float accumulatedHeight = 12f;
			this.AddWorldHeader(this._container, ref accumulatedHeight);
			// The four option buttons are created here but not appended. RefreshOptions decides
			// which ones are shown, and UpdatePanelOptionsPositioning resets their Top.
			UICharacterNameButton uICharacterNameButton = new UICharacterNameButton(Language.GetText("UI.HostOptionsSteamMultiplayer"), Language.GetText("UI.ConnectionPasswordEmpty"));
			uICharacterNameButton.Width = StyleDimension.FromPixelsAndPercent(0f, 1f);
			uICharacterNameButton.HAlign = 0.5f;
			uICharacterNameButton.Top = StyleDimension.FromPixels(accumulatedHeight);
			uICharacterNameButton.OnLeftMouseDown += Click_Steam;
			uICharacterNameButton.TextValue.TextOriginX = 1f;
			uICharacterNameButton.TextValue.Width = StyleDimension.FromPixelsAndPercent((0f - uICharacterNameButton.TextValue.Left.Pixels) - 12f, 1f);
			uICharacterNameButton.SetContents(GetEnabledString(enabled: true));
			uICharacterNameButton.SetSnapPoint("IP", 0);
			accumulatedHeight += uICharacterNameButton.Height.Pixels + 8f;
			this._steamNeworkingButton = uICharacterNameButton;
			UICharacterNameButton uICharacterNameButton2 = new UICharacterNameButton(Language.GetText("UI.HostOptionsAllowedUsers"), Language.GetText("UI.ConnectionPasswordEmpty"));
			uICharacterNameButton2.Width = StyleDimension.FromPixelsAndPercent(0f, 1f);
			uICharacterNameButton2.HAlign = 0.5f;
			uICharacterNameButton2.Top = StyleDimension.FromPixels(accumulatedHeight);
			uICharacterNameButton2.OnLeftMouseDown += Click_InviteOnly;
			uICharacterNameButton2.TextValue.TextOriginX = 1f;
			uICharacterNameButton2.TextValue.Width = StyleDimension.FromPixelsAndPercent((0f - uICharacterNameButton2.TextValue.Left.Pixels) - 12f, 1f);
			uICharacterNameButton2.SetContents(string.Empty);
			uICharacterNameButton2.SetSnapPoint("Port", 0);
			accumulatedHeight += uICharacterNameButton2.Height.Pixels + 8f;
			this._inviteOnlyButton = uICharacterNameButton2;
			UICharacterNameButton uICharacterNameButton3 = new UICharacterNameButton(Language.GetText("UI.HostOptionsFriendsOfFriends"), Language.GetText("UI.ConnectionPasswordEmpty"));
			uICharacterNameButton3.Width = StyleDimension.FromPixelsAndPercent(0f, 1f);
			uICharacterNameButton3.HAlign = 0.5f;
			uICharacterNameButton3.Top = StyleDimension.FromPixels(accumulatedHeight);
			uICharacterNameButton3.OnLeftMouseDown += Click_FriendsOfFriends;
			uICharacterNameButton3.TextValue.TextOriginX = 1f;
			uICharacterNameButton3.TextValue.Width = StyleDimension.FromPixelsAndPercent((0f - uICharacterNameButton3.TextValue.Left.Pixels) - 12f, 1f);
			uICharacterNameButton3.SetContents(string.Empty);
			// Shares the "Port" snap point with the allowed-users button.
			uICharacterNameButton3.SetSnapPoint("Port", 0);
			accumulatedHeight += uICharacterNameButton3.Height.Pixels + 8f;
			this._friendOfFirendsButton = uICharacterNameButton3;
			UICharacterNameButton uICharacterNameButton4 = new UICharacterNameButton(Language.GetText("UI.ConnectionPassword"), Language.GetText("UI.ConnectionPasswordEmpty"));
			uICharacterNameButton4.Width = StyleDimension.FromPixelsAndPercent(0f, 1f);
			uICharacterNameButton4.HAlign = 0.5f;
			uICharacterNameButton4.Top = StyleDimension.FromPixels(accumulatedHeight);
			uICharacterNameButton4.OnLeftMouseDown += Click_Password;
			uICharacterNameButton4.SetContents(Netplay.ServerPassword);
			uICharacterNameButton4.TextValue.TextOriginX = 1f;
			uICharacterNameButton4.TextValue.Width = StyleDimension.FromPixelsAndPercent((0f - uICharacterNameButton4.TextValue.Left.Pixels) - 12f, 1f);
			uICharacterNameButton4.SetSnapPoint("Password", 0);
			accumulatedHeight += uICharacterNameButton4.Height.Pixels + 8f;
			this._passwordButton = uICharacterNameButton4;
			this.MakeBackAndHostButtons(uIElement);
			Append(uIElement);
		}

		public override void PreUpdate()
		{
			this.RefreshOptions();
			this._worldName.SetText(Main.ActiveWorldFileData.GetWorldName());
			string worldSizeName = Main.ActiveWorldFileData.WorldSizeName;
			string text = "";
			Color textColor = Color.White;
			// Mode 3 is creative. Modes 0/1/2 map to levels 1/2/3, and ForTheWorthy raises the
			// level by one. For example, master with ForTheWorthy gives 4 (legendary) and normal
			// with ForTheWorthy gives 2 (expert). Any other mode shows as normal.
			int gameMode = Main.ActiveWorldFileData.GameMode;
			if (gameMode == 3)
			{
				text = Language.GetTextValue("UI.Creative");
				textColor = new Color(255, 131, 193);
			}
			else
			{
				int num = 1;
				switch (gameMode)
				{
				case 1:
					num = 2;
					break;
				case 2:
					num = 3;
					break;
				}
				if (Main.ActiveWorldFileData.ForTheWorthy)
				{
					num++;
				}
				switch (num)
				{
				case 2:
					text = Language.GetTextValue("UI.Expert");
					textColor = new Color(255, 153, 0);
					break;
				case 4:
					text = Language.GetTextValue("UI.Legendary");
					textColor = new Color(50, 205, 50);
					break;
				case 3:
					text = Language.GetTextValue("UI.Master");
					textColor = new Color(255, 38, 26);
					break;
				default:
					text = Language.GetTextValue("UI.Normal");
					break;
				}
			}
			this._worldMode.SetText(text);
			this._worldMode.TextColor = textColor;
			this._worldSize.SetText(worldSizeName);
			base.PreUpdate();
		}

		private void Click_GoBack(UIMouseEvent evt, UIElement listeningElement)
		{
			this.GoBack();
		}

		private void GoBack()
		{
			SoundEngine.PlaySound(11);
			Main.OpenMPLobbyUI();
		}

		private void MakeBackAndHostButtons(UIElement outerContainer)
		{
			UITextPanel<LocalizedText> uITextPanel = new UITextPanel<LocalizedText>(Language.GetText("UI.Back"), 0.7f, large: true);
			uITextPanel.Width.Set(-10f, 0.5f);
			uITextPanel.Height.Set(50f, 0f);
			uITextPanel.VAlign = 1f;
			uITextPanel.HAlign = 0f;
			uITextPanel.Top.Set(-45f, 0f);
			uITextPanel.OnMouseOver += FadedMouseOver;
			uITextPanel.OnMouseOut += FadedMouseOut;
			uITextPanel.OnLeftClick += Click_GoBack;
			outerContainer.Append(uITextPanel);
			this._backButton = uITextPanel;
			UITextPanel<LocalizedText> uITextPanel2 = new UITextPanel<LocalizedText>(Language.GetText("UI.Play"), 0.7f, large: true);
			uITextPanel2.CopyStyle(uITextPanel);
			uITextPanel2.HAlign = 1f;
			uITextPanel2.OnMouseOver += FadedMouseOver;
			uITextPanel2.OnMouseOut += FadedMouseOut;
			uITextPanel2.OnLeftClick += HostClick;
			outerContainer.Append(uITextPanel2);
			this._hostButton = uITextPanel2;
		}

		private void FadedMouseOver(UIMouseEvent evt, UIElement listeningElement)
		{
			SoundEngine.PlaySound(12);
			((UIPanel)evt.Target).BackgroundColor = new Color(73, 94, 171);
			((UIPanel)evt.Target).BorderColor = Colors.FancyUIFatButtonMouseOver;
		}

		private void FadedMouseOut(UIMouseEvent evt, UIElement listeningElement)
		{
			((UIPanel)evt.Target).BackgroundColor = new Color(63, 82, 151) * 0.7f;
			((UIPanel)evt.Target).BorderColor = Color.Black;
		}

		private void HostClick(UIMouseEvent evt, UIElement listeningElement)
		{
			Main.HostAndPlay();
		}

		public void HandleBackButtonUsage()
		{
			this.GoBack();
		}

		private void Click_Steam(UIMouseEvent evt, UIElement listeningElement)
		{
			// Turning lobby play off resets the whole mode to None. This clears the friends flags,
			// so re-enabling lobby starts invite-only with friends-of-friends off.
			Main.MenuServerMode ^= ServerMode.Lobby;
			if ((Main.MenuServerMode & ServerMode.Lobby) == 0)
			{
				Main.MenuServerMode = ServerMode.None;
			}
			SoundEngine.PlaySound(12);
		}

		/// <summary>
		/// A cancelled entry returns to this screen and leaves the stored password unchanged.
		/// </summary>
		private void OnCanceledInput()
		{
			Main.MenuUI.SetState(this);
		}

		private void Click_InviteOnly(UIMouseEvent evt, UIElement listeningElement)
		{
			Main.MenuServerMode ^= ServerMode.FriendsCanJoin;
			SoundEngine.PlaySound(12);
		}

		private void Click_FriendsOfFriends(UIMouseEvent evt, UIElement listeningElement)
		{
			Main.MenuServerMode ^= ServerMode.FriendsOfFriends;
			SoundEngine.PlaySound(12);
		}

		private void Click_Password(UIMouseEvent evt, UIElement listeningElement)
		{
			SoundEngine.PlaySound(10);
			Main.clrInput();
			// The keyboard opens prefilled with the current password and calls back into
			// OnFinishedPassword or OnCanceledInput.
			UIVirtualKeyboard state = new UIVirtualKeyboard(Lang.menu[7].Value, Netplay.ServerPassword, OnFinishedPassword, OnCanceledInput, 0, true, 20);
			Main.MenuUI.SetState(state);
		}

		private void OnFinishedPassword(string password)
		{
			Netplay.ServerPassword = password;
			this._passwordButton.SetContents(Netplay.ServerPassword);
			Main.MenuUI.SetState(this);
		}

		public override void OnActivate()
		{
			// The password may have changed while the screen was inactive. The focus set here is
			// moved to 3003 on the first draw when not in Steam mode.
			this._passwordButton.SetContents(Netplay.ServerPassword);
			if (PlayerInput.UsingGamepadUI)
			{
				UILinkPointNavigator.ChangePoint(3000);
			}
			base.OnActivate();
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			base.Draw(spriteBatch);
			// Link positions are read from the dimensions used in the draw just made, and are set
			// again every frame.
			this.SetupGamepadPoints(spriteBatch);
		}

		private void SetupGamepadPoints(SpriteBatch spriteBatch)
		{
			UILinkPointNavigator.Shortcuts.BackButtonCommand = 7;
			if (SocialAPI.Mode == SocialMode.Steam)
			{
				bool flag = (Main.MenuServerMode & ServerMode.Lobby) != 0;
				// Keeps gamepad focus inside this screen's ids. If lobby play is off, focus is
				// pulled off the hidden rows 3001 and 3002.
				if (UILinkPointNavigator.CurrentPoint < 3000 || UILinkPointNavigator.CurrentPoint > 3005)
				{
					UILinkPointNavigator.ChangePoint(3000);
				}
				if (!flag && (UILinkPointNavigator.CurrentPoint == 3001 || UILinkPointNavigator.CurrentPoint == 3002))
				{
					UILinkPointNavigator.ChangePoint(3000);
				}
				if (flag)
				{
					UILinkPointNavigator.SetPosition(3001, this._inviteOnlyButton.GetDimensions().ToRectangle().Center.ToVector2());
					UILinkPointNavigator.SetPosition(3002, this._friendOfFirendsButton.GetDimensions().ToRectangle().Center.ToVector2());
				}
				UILinkPointNavigator.SetPosition(3000, this._steamNeworkingButton.GetDimensions().ToRectangle().Center.ToVector2());
				UILinkPointNavigator.SetPosition(3003, this._passwordButton.GetDimensions().ToRectangle().Center.ToVector2());
				UILinkPointNavigator.SetPosition(3004, this._backButton.GetDimensions().ToRectangle().Center.ToVector2());
				UILinkPointNavigator.SetPosition(3005, this._hostButton.GetDimensions().ToRectangle().Center.ToVector2());
				// SetLinks takes left, right, up, down. Back and play point right/left at each
				// other and both point up to the password row.
				UILinkPointNavigator.Points[3004].SetLinks(-3, 3005, 3003, -2);
				UILinkPointNavigator.Points[3005].SetLinks(3004, -4, 3003, -2);
				if (flag)
				{
					// With lobby on, the vertical chain runs 3000 → 3001 → 3002 → 3003 → play.
					// With it off, 3000 links straight to 3003.
					UILinkPointNavigator.Points[3003].SetLinks(-3, -4, 3002, 3005);
					UILinkPointNavigator.Points[3002].SetLinks(-3, -4, 3001, 3003);
					UILinkPointNavigator.Points[3001].SetLinks(-3, -4, 3000, 3002);
					UILinkPointNavigator.Points[3000].SetLinks(-3, -4, -1, 3001);
				}
				else
				{
					UILinkPointNavigator.Points[3003].SetLinks(-3, -4, 3000, 3005);
					UILinkPointNavigator.Points[3000].SetLinks(-3, -4, -1, 3003);
				}
			}
			else
			{
				// Without Steam only the password row and the two buttons have link points, and
				// focus is clamped to 3003–3005.
				UILinkPointNavigator.SetPosition(3003, this._passwordButton.GetDimensions().ToRectangle().Center.ToVector2());
				UILinkPointNavigator.SetPosition(3004, this._backButton.GetDimensions().ToRectangle().Center.ToVector2());
				UILinkPointNavigator.SetPosition(3005, this._hostButton.GetDimensions().ToRectangle().Center.ToVector2());
				if (UILinkPointNavigator.CurrentPoint < 3003 || UILinkPointNavigator.CurrentPoint > 3005)
				{
					UILinkPointNavigator.ChangePoint(3003);
				}
				UILinkPointNavigator.Points[3003].SetLinks(-3, -4, -1, 3005);
				UILinkPointNavigator.Points[3004].SetLinks(-3, 3005, 3003, -2);
				UILinkPointNavigator.Points[3005].SetLinks(3004, -4, 3003, -2);
			}
		}
	}
}
