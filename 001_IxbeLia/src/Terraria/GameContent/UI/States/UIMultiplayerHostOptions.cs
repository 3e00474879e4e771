/*
 * Builds the screen for hosting a multiplayer world: a header for the active world (icon, name,
 * difficulty, size), a column of option rows, and back and play buttons below. OnInitialize
 * creates every element once, but the option rows are placed in the panel only by RefreshOptions
 * and UpdatePanelOptionsPositioning, which PreUpdate runs each tick. Which rows appear depends on
 * whether SocialAPI.Network exists and on the Lobby bit of Main.MenuServerMode. The click handlers
 * flip bits of that shared flag, and the next PreUpdate shows the change. The password row reads
 * and writes Netplay.ServerPassword through a virtual keyboard state that hands control back here,
 * and each Draw places gamepad link points on the laid-out buttons.
 */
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
	/// Implements IHaveBackButtonCommand through HandleBackButtonUsage, which returns to the
	/// multiplayer lobby menu just as the back button does.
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
		/// <summary>
		/// Held as a plain element because it is either an animated framed image or a cycling
		/// image; RefreshWorldIcon replaces it in place.
		/// </summary>
		private UIElement _worldIcon;
		/// <summary>
		/// Vertical offset the icon was built at, kept so RefreshWorldIcon can rebuild it in the
		/// same place.
		/// </summary>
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
		/// Tick counter, current row (0 to 15) and current column (0 to 6) of the animated icon's 7
		/// by 16 sprite sheet, all advanced by UpdateGlitchAnimation.
		/// </summary>
		protected int _glitchFrameCounter;
		protected int _glitchFrame;
		protected int _glitchVariation;
		/// <summary>
		/// Gamepad link point ids.
		/// </summary>
		private const int PlatformMPButtonIndex = 3000;
		private const int AllowedUsersButtonIndex = 3001;
		private const int FriendsButtonIndex = 3002;
		private const int PasswordButtonIndex = 3003;
		private const int BackButtonIndex = 3004;
		/// <summary>
		/// The ids 3000 to 3005 are contiguous, and SetupGamepadPoints relies on this when it
		/// clamps the current point with range checks.
		/// </summary>
		private const int PlayButtonIndex = 3005;
		/// <summary>
		/// Rows currently appended to _container, in display order; compared against
		/// refreshPanelOptions, which RefreshOptions rebuilds every tick.
		/// </summary>
		private List<UIElement> panelOptions = new List<UIElement>();
		/// <summary>
		/// Scratch list refilled each tick; it is never appended itself, only copied into
		/// panelOptions.
		/// </summary>
		private List<UIElement> refreshPanelOptions = new List<UIElement>();
		/// <summary>
		/// Re-lays out the panel only when the wanted rows differ from the placed ones. Comparing
		/// counts is enough because RefreshOptions produces only three sets: password alone (1),
		/// platform and password (2), or all four rows (4). panelOptions starts empty, so the first
		/// call always builds.
		/// </summary>
		private void UpdatePanelOptionsPositioning()
		{
			if (this.panelOptions.Count == this.refreshPanelOptions.Count)
			{
				return;
			}
			this.panelOptions.Clear();
			this.panelOptions.AddRange(this.refreshPanelOptions);
			// All children are removed and the header is re-appended first, so the header keeps
			// its place and any row hidden since the last build leaves the panel.
			this._container.RemoveAllChildren();
			this._container.Append(this._worldBacking);
			this._container.Append(this._worldIcon);
			this._container.Append(this._worldDivider);
			this._container.Append(this._worldName);
			this._container.Append(this._worldModeBacking);
			this._container.Append(this._worldSizeBacking);
			// Rows start below the header at the same offset AddWorldHeader reaches (12 start,
			// backing height, 4 gap) and are spaced 44 px apart. This overwrites the Top values
			// set in OnInitialize.
			float top = 12f + this._worldBacking.Height.Pixels + 4f;
			for (int i = 0; i < this.panelOptions.Count; i++)
			{
				this.panelOptions[i].Top = StyleDimension.FromPixels(top);
				this._container.Append(this.panelOptions[i]);
				top += 44f;
			}
			this._container.Recalculate();
			// The outer height is derived from the rows. For example, a 64 px backing with two
			// rows gives top = 12 + 64 + 4 + 88 = 168, so the outer element is 290 px. The inner
			// panel is 110 px shorter, which leaves room for the back and play buttons.
			this._outerContainer.Height.Pixels = 122f + top;
			this._outerContainer.Recalculate();
		}

		/// <summary>
		/// Rebuilds the wanted row list from current state. Without SocialAPI.Network only the
		/// password row is offered. With it, the platform row always shows and reflects the Lobby
		/// bit, and the allowed users and friends rows appear only while Lobby is set. Password is
		/// always last.
		/// </summary>
		private void RefreshOptions()
		{
			this.refreshPanelOptions.Clear();
			if (SocialAPI.Network == null)
			{
				this.refreshPanelOptions.Add(this._passwordButton);
			}
			else
			{
				bool lobbyEnabled = (Main.MenuServerMode & ServerMode.Lobby) != 0;
				this._steamNeworkingButton.SetContents(this.GetEnabledString(lobbyEnabled));
				this.refreshPanelOptions.Add(this._steamNeworkingButton);
				if (lobbyEnabled)
				{
					// Invite only means the FriendsCanJoin bit is clear. The same flag also picks
					// the friends row's title, so in invite only mode that row reads as a friends
					// can invite option.
					bool inviteOnly = (Main.MenuServerMode & ServerMode.FriendsCanJoin) == 0;
					this._inviteOnlyButton.SetContents(Language.GetTextValue(inviteOnly ? "UI.HostOptionsAllowedUsers_InviteOnly" : "UI.HostOptionsAllowedUsers_Friends"));
					this.refreshPanelOptions.Add(this._inviteOnlyButton);
					this._friendOfFirendsButton.TitleValue.SetText(Language.GetTextValue(inviteOnly ? "UI.HostOptionsFriendsCanInvite" : "UI.HostOptionsFriendsOfFriends"));
					bool friendsOfFriends = (Main.MenuServerMode & ServerMode.FriendsOfFriends) != 0;
					this._friendOfFirendsButton.SetContents(this.GetEnabledString(friendsOfFriends));
					this.refreshPanelOptions.Add(this._friendOfFirendsButton);
				}
				this.refreshPanelOptions.Add(this._passwordButton);
				// Runs after the SetContents and SetText calls above so widths fit the new text;
				// it is not reached when SocialAPI.Network is null.
				this.RefreshTextWidths();
			}
			// Runs on both paths, so switching between row sets re-lays out the panel on the same
			// tick.
			this.UpdatePanelOptionsPositioning();
		}

		/// <summary>
		/// For each of the four buttons, recalculates the title, then sizes the value text to span
		/// from its own left offset to 12 px short of the button's right edge. With TextOriginX 1,
		/// set in OnInitialize, the value ends right-aligned there.
		/// </summary>
		private void RefreshTextWidths()
		{
			this._steamNeworkingButton.TitleValue.Recalculate();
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

		/// <summary>
		/// Localized label for a boolean option, used by the platform and friends of friends rows.
		/// </summary>
		private string GetEnabledString(bool enabled)
		{
			return Language.GetTextValue(enabled ? "GameUI.Enabled" : "GameUI.Disabled");
		}

		/// <summary>
		/// Collects one icon for each special seed flag set on the active world, in a fixed order,
		/// for UICyclingImage to cycle through. When no flag is set, the list holds only the plain
		/// world icon, so it is never empty. ZenithWorld is not checked here because GetIconElement
		/// handles it before calling this.
		/// </summary>
		protected List<Asset<Texture2D>> GetIcons()
		{
			List<Asset<Texture2D>> list = new List<Asset<Texture2D>>();
			if (Main.ActiveWorldFileData.DrunkWorld)
			{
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
		/// Builds the asset path by appending, in order: Icon, then Hallow for a hardmode world,
		/// then Corruption or Crimson, then the seed name. A hardmode crimson world with seed Remix
		/// gives Images/UI/IconHallowCrimsonRemix. The fallback for a non-hardmode corruption world
		/// gives Images/UI/IconCorruption. The texture loads immediately, so it is ready when the
		/// icon is built.
		/// </summary>
		private static Asset<Texture2D> GetSeedIcon(string seed, bool hardmodeVariants = true, bool evilVariants = true)
		{
			string assetName = "Images/UI/Icon";
			if (hardmodeVariants)
			{
				assetName += (Main.ActiveWorldFileData.IsHardMode ? "Hallow" : "");
			}
			if (evilVariants)
			{
				// Any world without the corruption flag gets the Crimson variant.
				assetName += (Main.ActiveWorldFileData.HasCorruption ? "Corruption" : "Crimson");
			}
			assetName += seed;
			return Main.Assets.Request<Texture2D>(assetName, AssetRequestMode.ImmediateLoad);
		}

		/// <summary>
		/// Advances the animated icon once per update. Frame 0 holds for a random 15 to 120 ticks
		/// and every other frame holds for 3, so the sheet plays in short bursts with pauses
		/// between them.
		/// </summary>
		private void UpdateGlitchAnimation(UIElement affectedElement)
		{
			int minWait = 3;
			int maxWait = 3;
			if (_glitchFrame == 0)
			{
				minWait = 15;
				maxWait = 120;
			}
			// Next's upper bound is exclusive, hence maxWait + 1. The threshold is drawn anew each
			// tick, so on frame 0 every tick from the 15th onward has its own chance to advance.
			if (++_glitchFrameCounter >= Main.rand.Next(minWait, maxWait + 1))
			{
				_glitchFrameCounter = 0;
				// Frames wrap from 15 back to 0. At frames 4, 8 and 12 there is a one in three
				// chance of switching to a random column from 0 to 6; otherwise the column
				// persists, including across wraps.
				_glitchFrame = (_glitchFrame + 1) % 16;
				if ((_glitchFrame == 4 || _glitchFrame == 8 || _glitchFrame == 12) && Main.rand.Next(3) == 0)
				{
					_glitchVariation = Main.rand.Next(7);
				}
			}
			(affectedElement as UIImageFramed).SetFrame(7, 16, _glitchVariation, _glitchFrame);
		}

		/// <summary>
		/// Builds the world icon at accumulatedHeight plus 8 and 8 px from the left. Zenith worlds
		/// get the 7 by 16 animated sheet driven by UpdateGlitchAnimation, which is hooked only
		/// onto this framed image. All other worlds get a cycling image of the icons from GetIcons.
		/// </summary>
		protected UIElement GetIconElement(float accumulatedHeight)
		{
			if (Main.ActiveWorldFileData.ZenithWorld)
			{
				Asset<Texture2D> texture = Main.Assets.Request<Texture2D>("Images/UI/IconEverythingAnimated", AssetRequestMode.ImmediateLoad);
				UIImageFramed animatedIcon = new UIImageFramed(texture, texture.Frame(7, 16));
				animatedIcon.Top = new StyleDimension(accumulatedHeight + 8f, 0f);
				animatedIcon.Left = new StyleDimension(8f, 0f);
				animatedIcon.OnUpdate += UpdateGlitchAnimation;
				return animatedIcon;
			}
			return new UICyclingImage(GetIcons())
			{
				Top = new StyleDimension(accumulatedHeight + 8f, 0f),
				Left = new StyleDimension(8f, 0f)
			};
		}

		/// <summary>
		/// Swaps the icon for a freshly built one at the stored height, and does nothing before
		/// AddWorldHeader has run. UpdatePanelOptionsPositioning re-appends the _worldIcon field,
		/// so a later rebuild keeps the new icon.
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
		/// Lays out the header from the icon's size and advances accumulatedHeight past it. For a
		/// 48 px icon at accumulatedHeight 12: the icon top is 20 and the backing spans 12 to 76
		/// (64 px). The divider's 4 px bar has top 42, centred on 44. The name sits at top 24, the
		/// mode and size panels sit at top 50 with height 16, and accumulatedHeight becomes 80.
		/// </summary>
		private void AddWorldHeader(UIElement container, ref float accumulatedHeight)
		{
			this._worldIconHeight = accumulatedHeight;
			UIElement icon = this.GetIconElement(accumulatedHeight);
			UIPanel backing = new UIPanel
			{
				HAlign = 0.5f,
				VAlign = 0f,
				Width = StyleDimension.FromPixelsAndPercent(0f, 1f),
				Top = StyleDimension.FromPixels(icon.Top.Pixels - 8f),
				Height = StyleDimension.FromPixelsAndPercent(icon.Height.Pixels + 16f, 0f),
				IgnoresMouseInteraction = true
			};
			// Starts at the icon's right edge and stretches to 2 px short of the panel's right
			// side, with its 4 px height centred on the icon's middle.
			UIImage divider = new UIImage(this._dividerTexture)
			{
				ScaleToFit = true,
				HAlign = 0f,
				VAlign = 0f,
				Left = StyleDimension.FromPixelsAndPercent(icon.Width.Pixels + icon.Left.Pixels, 0f),
				Width = StyleDimension.FromPixelsAndPercent((0f - icon.Width.Pixels) - icon.Left.Pixels - 2f, 1f),
				Top = StyleDimension.FromPixels(icon.Top.Pixels + icon.Height.Pixels / 2f - 2f),
				Height = StyleDimension.FromPixels(4f)
			};
			// The name shares the divider's width and starts 8 px right of the icon, just above
			// the divider.
			UIText nameText = new UIText(string.Empty)
			{
				HAlign = 0f,
				VAlign = 0f,
				Width = divider.Width,
				Height = StyleDimension.FromPixelsAndPercent(64f, 0f),
				Top = StyleDimension.FromPixelsAndPercent(icon.Top.Pixels + 4f, 0f),
				Left = StyleDimension.FromPixelsAndPercent(icon.Width.Pixels + icon.Left.Pixels + 8f, 0f)
			};
			nameText.TextOriginX = 0f;
			// The mode and size panels sit side by side below the divider. Each is 140 px wide
			// with an 8 px gap between them and is half the icon height less 8 px tall.
			UIPanel modeBacking = new UIPanel(this._innerPanelTexture, null, 6, 12)
			{
				HAlign = 0f,
				VAlign = 0f,
				Top = StyleDimension.FromPixelsAndPercent(divider.Top.Pixels + 8f, 0f),
				Left = StyleDimension.FromPixelsAndPercent(icon.Width.Pixels + icon.Left.Pixels + 8f, 0f),
				Width = StyleDimension.FromPixels(140f),
				Height = StyleDimension.FromPixels(icon.Height.Pixels / 2f - 8f)
			};
			UIText modeText = new UIText("", 0.82f)
			{
				HAlign = 0.5f,
				VAlign = 0.5f,
				Width = StyleDimension.FromPercent(1f),
				Height = StyleDimension.FromPercent(1f)
			};
			modeText.TextOriginY = 0.5f;
			modeBacking.Append(modeText);
			UIPanel sizeBacking = new UIPanel(this._innerPanelTexture, null, 6, 12)
			{
				HAlign = 0f,
				VAlign = 0f,
				Top = StyleDimension.FromPixelsAndPercent(divider.Top.Pixels + 8f, 0f),
				Left = StyleDimension.FromPixelsAndPercent(modeBacking.Width.Pixels + modeBacking.Left.Pixels + 8f, 0f),
				Width = StyleDimension.FromPixels(140f),
				Height = StyleDimension.FromPixels(icon.Height.Pixels / 2f - 8f)
			};
			UIText sizeText = new UIText("", 0.82f)
			{
				HAlign = 0.5f,
				VAlign = 0.5f,
				Width = StyleDimension.FromPercent(1f),
				Height = StyleDimension.FromPercent(1f)
			};
			sizeText.TextOriginY = 0.5f;
			sizeBacking.Append(sizeText);
			container.Append(backing);
			container.Append(icon);
			container.Append(divider);
			container.Append(nameText);
			container.Append(modeBacking);
			container.Append(sizeBacking);
			// This 4 px gap matches the one UpdatePanelOptionsPositioning adds when it places the
			// rows.
			accumulatedHeight += backing.Height.Pixels + 4f;
			// Kept so UpdatePanelOptionsPositioning can re-append the header after clearing the
			// container, and so PreUpdate can set the texts.
			this._worldBacking = backing;
			this._worldIcon = icon;
			this._worldDivider = divider;
			this._worldName = nameText;
			this._worldModeBacking = modeBacking;
			this._worldSizeBacking = sizeBacking;
			this._worldSize = sizeText;
			this._worldMode = modeText;
		}

		/// <summary>
		/// Creates every element once. The outer element starts 326 px tall, but
		/// UpdatePanelOptionsPositioning resets that height on the first update. The title is
		/// offset 40 px above the outer element's top.
		/// </summary>
		public override void OnInitialize()
		{
			this._dividerTexture = Main.Assets.Request<Texture2D>("Images/UI/Divider", AssetRequestMode.ImmediateLoad);
			this._innerPanelTexture = Main.Assets.Request<Texture2D>("Images/UI/InnerPanelBackground", AssetRequestMode.ImmediateLoad);
			UIElement outerContainer = new UIElement();
			outerContainer.Width = StyleDimension.FromPixels(500f);
			outerContainer.Top.Set(220f, 0f);
			outerContainer.Height.Set(326f, 0f);
			outerContainer.HAlign = 0.5f;
			this._outerContainer = outerContainer;
			UIPanel container = new UIPanel();
			container.Width.Set(0f, 1f);
			container.Height.Set(-110f, 1f);
			container.BackgroundColor = new Color(33, 43, 79) * 0.8f;
			container.SetPadding(8f);
			this._container = container;
			outerContainer.Append(container);
			UITextPanel<LocalizedText> title = new UITextPanel<LocalizedText>(Language.GetText("UI.HostOptionsTitle"), 0.8f, large: true);
			title.HAlign = 0.5f;
			title.Top.Set(-40f, 0f);
			title.SetPadding(15f);
			title.BackgroundColor = new Color(73, 94, 171);
			this._title = title;
			outerContainer.Append(title);
			// The four option buttons take their Tops from this running height but are not
			// appended here; UpdatePanelOptionsPositioning appends the ones in use and replaces
			// these Tops.
			float accumulatedHeight = 12f;
			this.AddWorldHeader(this._container, ref accumulatedHeight);
			UICharacterNameButton steamNetworkingButton = new UICharacterNameButton(Language.GetText("UI.HostOptionsSteamMultiplayer"), Language.GetText("UI.ConnectionPasswordEmpty"));
			steamNetworkingButton.Width = StyleDimension.FromPixelsAndPercent(0f, 1f);
			steamNetworkingButton.HAlign = 0.5f;
			steamNetworkingButton.Top = StyleDimension.FromPixels(accumulatedHeight);
			steamNetworkingButton.OnLeftMouseDown += Click_Steam;
			steamNetworkingButton.TextValue.TextOriginX = 1f;
			// With TextOriginX 1, the value text is right-aligned to 12 px short of the button's
			// right edge; RefreshTextWidths reapplies this width after the text changes.
			steamNetworkingButton.TextValue.Width = StyleDimension.FromPixelsAndPercent((0f - steamNetworkingButton.TextValue.Left.Pixels) - 12f, 1f);
			// Initial contents only; RefreshOptions sets the platform, allowed users and friends
			// values from Main.MenuServerMode each tick.
			steamNetworkingButton.SetContents(GetEnabledString(enabled: true));
			steamNetworkingButton.SetSnapPoint("IP", 0);
			accumulatedHeight += steamNetworkingButton.Height.Pixels + 8f;
			this._steamNeworkingButton = steamNetworkingButton;
			UICharacterNameButton inviteOnlyButton = new UICharacterNameButton(Language.GetText("UI.HostOptionsAllowedUsers"), Language.GetText("UI.ConnectionPasswordEmpty"));
			inviteOnlyButton.Width = StyleDimension.FromPixelsAndPercent(0f, 1f);
			inviteOnlyButton.HAlign = 0.5f;
			inviteOnlyButton.Top = StyleDimension.FromPixels(accumulatedHeight);
			inviteOnlyButton.OnLeftMouseDown += Click_InviteOnly;
			inviteOnlyButton.TextValue.TextOriginX = 1f;
			inviteOnlyButton.TextValue.Width = StyleDimension.FromPixelsAndPercent((0f - inviteOnlyButton.TextValue.Left.Pixels) - 12f, 1f);
			inviteOnlyButton.SetContents(string.Empty);
			inviteOnlyButton.SetSnapPoint("Port", 0);
			accumulatedHeight += inviteOnlyButton.Height.Pixels + 8f;
			this._inviteOnlyButton = inviteOnlyButton;
			UICharacterNameButton friendsOfFriendsButton = new UICharacterNameButton(Language.GetText("UI.HostOptionsFriendsOfFriends"), Language.GetText("UI.ConnectionPasswordEmpty"));
			friendsOfFriendsButton.Width = StyleDimension.FromPixelsAndPercent(0f, 1f);
			friendsOfFriendsButton.HAlign = 0.5f;
			friendsOfFriendsButton.Top = StyleDimension.FromPixels(accumulatedHeight);
			friendsOfFriendsButton.OnLeftMouseDown += Click_FriendsOfFriends;
			friendsOfFriendsButton.TextValue.TextOriginX = 1f;
			friendsOfFriendsButton.TextValue.Width = StyleDimension.FromPixelsAndPercent((0f - friendsOfFriendsButton.TextValue.Left.Pixels) - 12f, 1f);
			friendsOfFriendsButton.SetContents(string.Empty);
			friendsOfFriendsButton.SetSnapPoint("Port", 0);
			accumulatedHeight += friendsOfFriendsButton.Height.Pixels + 8f;
			this._friendOfFirendsButton = friendsOfFriendsButton;
			UICharacterNameButton passwordButton = new UICharacterNameButton(Language.GetText("UI.ConnectionPassword"), Language.GetText("UI.ConnectionPasswordEmpty"));
			passwordButton.Width = StyleDimension.FromPixelsAndPercent(0f, 1f);
			passwordButton.HAlign = 0.5f;
			passwordButton.Top = StyleDimension.FromPixels(accumulatedHeight);
			passwordButton.OnLeftMouseDown += Click_Password;
			// Shows the current Netplay.ServerPassword; OnActivate and OnFinishedPassword refresh
			// it later.
			passwordButton.SetContents(Netplay.ServerPassword);
			passwordButton.TextValue.TextOriginX = 1f;
			passwordButton.TextValue.Width = StyleDimension.FromPixelsAndPercent((0f - passwordButton.TextValue.Left.Pixels) - 12f, 1f);
			passwordButton.SetSnapPoint("Password", 0);
			accumulatedHeight += passwordButton.Height.Pixels + 8f;
			this._passwordButton = passwordButton;
			// The back and play buttons go on the outer element rather than the inner panel, so
			// clearing the panel's children leaves them in place.
			this.MakeBackAndHostButtons(outerContainer);
			Append(outerContainer);
		}

		/// <summary>
		/// Runs every tick before the base update. It rebuilds the rows, then fills in the world
		/// name, difficulty and size, where the difficulty label combines GameMode with the
		/// ForTheWorthy flag.
		/// </summary>
		public override void PreUpdate()
		{
			this.RefreshOptions();
			this._worldName.SetText(Main.ActiveWorldFileData.GetWorldName());
			string worldSizeName = Main.ActiveWorldFileData.WorldSizeName;
			string modeText = "";
			Color textColor = Color.White;
			int gameMode = Main.ActiveWorldFileData.GameMode;
			// GameMode 3 shows Creative in pink, whatever ForTheWorthy says.
			if (gameMode == 3)
			{
				modeText = Language.GetTextValue("UI.Creative");
				textColor = new Color(255, 131, 193);
			}
			else
			{
				// Maps GameMode 0, 1 and 2 to levels 1, 2 and 3 and any other value to 1, and
				// ForTheWorthy adds one. So an expert world (1) with ForTheWorthy reaches level 3
				// and shows Master, a master world with it reaches 4 and shows Legendary, and a
				// normal world with it shows Expert.
				int level = 1;
				switch (gameMode)
				{
				case 1:
					level = 2;
					break;
				case 2:
					level = 3;
					break;
				}
				if (Main.ActiveWorldFileData.ForTheWorthy)
				{
					level++;
				}
				switch (level)
				{
				case 2:
					modeText = Language.GetTextValue("UI.Expert");
					textColor = new Color(255, 153, 0);
					break;
				case 4:
					modeText = Language.GetTextValue("UI.Legendary");
					textColor = new Color(50, 205, 50);
					break;
				case 3:
					modeText = Language.GetTextValue("UI.Master");
					textColor = new Color(255, 38, 26);
					break;
				// Level 1 lands here and keeps the white colour set above.
				default:
					modeText = Language.GetTextValue("UI.Normal");
					break;
				}
			}
			this._worldMode.SetText(modeText);
			this._worldMode.TextColor = textColor;
			this._worldSize.SetText(worldSizeName);
			base.PreUpdate();
		}

		private void Click_GoBack(UIMouseEvent evt, UIElement listeningElement)
		{
			this.GoBack();
		}

		/// <summary>
		/// Shared by the back button click and the back command interface member.
		/// </summary>
		private void GoBack()
		{
			SoundEngine.PlaySound(11);
			Main.OpenMPLobbyUI();
		}

		/// <summary>
		/// Both buttons are half the width less 10 px and 50 px tall, pinned to the outer element's
		/// bottom and lifted 45 px. The play button copies the back button's style and is then
		/// moved to the right edge.
		/// </summary>
		private void MakeBackAndHostButtons(UIElement outerContainer)
		{
			UITextPanel<LocalizedText> backButton = new UITextPanel<LocalizedText>(Language.GetText("UI.Back"), 0.7f, large: true);
			backButton.Width.Set(-10f, 0.5f);
			backButton.Height.Set(50f, 0f);
			backButton.VAlign = 1f;
			backButton.HAlign = 0f;
			backButton.Top.Set(-45f, 0f);
			backButton.OnMouseOver += FadedMouseOver;
			backButton.OnMouseOut += FadedMouseOut;
			backButton.OnLeftClick += Click_GoBack;
			outerContainer.Append(backButton);
			this._backButton = backButton;
			UITextPanel<LocalizedText> hostButton = new UITextPanel<LocalizedText>(Language.GetText("UI.Play"), 0.7f, large: true);
			hostButton.CopyStyle(backButton);
			hostButton.HAlign = 1f;
			hostButton.OnMouseOver += FadedMouseOver;
			hostButton.OnMouseOut += FadedMouseOut;
			hostButton.OnLeftClick += HostClick;
			outerContainer.Append(hostButton);
			this._hostButton = hostButton;
		}

		/// <summary>
		/// The target is cast to UIPanel; these handlers are attached only to the back and play
		/// text panels.
		/// </summary>
		private void FadedMouseOver(UIMouseEvent evt, UIElement listeningElement)
		{
			SoundEngine.PlaySound(12);
			((UIPanel)evt.Target).BackgroundColor = new Color(73, 94, 171);
			((UIPanel)evt.Target).BorderColor = Colors.FancyUIFatButtonMouseOver;
		}

		/// <summary>
		/// Restores the dimmed background and black border after the hover styling.
		/// </summary>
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

		/// <summary>
		/// Flips the Lobby bit. Turning it off resets the whole mode to None, which clears the
		/// friends bits too. Turning it back on then starts from Lobby alone, which RefreshOptions
		/// shows as invite only with friends of friends disabled.
		/// </summary>
		private void Click_Steam(UIMouseEvent evt, UIElement listeningElement)
		{
			Main.MenuServerMode ^= ServerMode.Lobby;
			if ((Main.MenuServerMode & ServerMode.Lobby) == 0)
			{
				Main.MenuServerMode = ServerMode.None;
			}
			SoundEngine.PlaySound(12);
		}

		/// <summary>
		/// Returns to this state from the virtual keyboard without touching the password.
		/// </summary>
		private void OnCanceledInput()
		{
			Main.MenuUI.SetState(this);
		}

		private void Click_InviteOnly(UIMouseEvent evt, UIElement listeningElement)
		{
			// A cleared FriendsCanJoin bit is what RefreshOptions reads as invite only.
			Main.MenuServerMode ^= ServerMode.FriendsCanJoin;
			SoundEngine.PlaySound(12);
		}

		private void Click_FriendsOfFriends(UIMouseEvent evt, UIElement listeningElement)
		{
			// Toggled independently of FriendsCanJoin; that bit changes this row's title, but the
			// row's value shows only this bit.
			Main.MenuServerMode ^= ServerMode.FriendsOfFriends;
			SoundEngine.PlaySound(12);
		}

		/// <summary>
		/// Clears pending input, then swaps the menu to a virtual keyboard prefilled with the
		/// current password. The keyboard calls OnFinishedPassword or OnCanceledInput, and each of
		/// them sets this state back.
		/// </summary>
		private void Click_Password(UIMouseEvent evt, UIElement listeningElement)
		{
			SoundEngine.PlaySound(10);
			Main.clrInput();
			UIVirtualKeyboard state = new UIVirtualKeyboard(Lang.menu[7].Value, Netplay.ServerPassword, OnFinishedPassword, OnCanceledInput, 0, true, 20);
			Main.MenuUI.SetState(state);
		}

		/// <summary>
		/// Stores the entered text as the server password before returning, so the row shows the
		/// stored value.
		/// </summary>
		private void OnFinishedPassword(string password)
		{
			Netplay.ServerPassword = password;
			this._passwordButton.SetContents(Netplay.ServerPassword);
			Main.MenuUI.SetState(this);
		}

		/// <summary>
		/// Reloads the password row from Netplay.ServerPassword on each activation. With gamepad
		/// UI, it also starts the selection on the platform row id.
		/// </summary>
		public override void OnActivate()
		{
			this._passwordButton.SetContents(Netplay.ServerPassword);
			if (PlayerInput.UsingGamepadUI)
			{
				UILinkPointNavigator.ChangePoint(PlatformMPButtonIndex);
			}
			base.OnActivate();
		}

		/// <summary>
		/// Gamepad points are placed after the base draw, using the dimensions laid out for this
		/// frame.
		/// </summary>
		public override void Draw(SpriteBatch spriteBatch)
		{
			base.Draw(spriteBatch);
			this.SetupGamepadPoints(spriteBatch);
		}

		/// <summary>
		/// Places and links the gamepad points every frame. In Steam mode, the selection moves to
		/// the platform row if it is outside 3000 to 3005, or if it is on the allowed users or
		/// friends row while Lobby is off. Other modes use only password, back and play, and clamp
		/// the selection to 3003 to 3005.
		/// </summary>
		private void SetupGamepadPoints(SpriteBatch spriteBatch)
		{
			UILinkPointNavigator.Shortcuts.BackButtonCommand = 7;
			if (SocialAPI.Mode == SocialMode.Steam)
			{
				bool lobbyEnabled = (Main.MenuServerMode & ServerMode.Lobby) != 0;
				if (UILinkPointNavigator.CurrentPoint < PlatformMPButtonIndex || UILinkPointNavigator.CurrentPoint > PlayButtonIndex)
				{
					UILinkPointNavigator.ChangePoint(PlatformMPButtonIndex);
				}
				if (!lobbyEnabled && (UILinkPointNavigator.CurrentPoint == AllowedUsersButtonIndex || UILinkPointNavigator.CurrentPoint == FriendsButtonIndex))
				{
					UILinkPointNavigator.ChangePoint(PlatformMPButtonIndex);
				}
				if (lobbyEnabled)
				{
					UILinkPointNavigator.SetPosition(AllowedUsersButtonIndex, this._inviteOnlyButton.GetDimensions().ToRectangle().Center.ToVector2());
					UILinkPointNavigator.SetPosition(FriendsButtonIndex, this._friendOfFirendsButton.GetDimensions().ToRectangle().Center.ToVector2());
				}
				UILinkPointNavigator.SetPosition(PlatformMPButtonIndex, this._steamNeworkingButton.GetDimensions().ToRectangle().Center.ToVector2());
				UILinkPointNavigator.SetPosition(PasswordButtonIndex, this._passwordButton.GetDimensions().ToRectangle().Center.ToVector2());
				UILinkPointNavigator.SetPosition(BackButtonIndex, this._backButton.GetDimensions().ToRectangle().Center.ToVector2());
				UILinkPointNavigator.SetPosition(PlayButtonIndex, this._hostButton.GetDimensions().ToRectangle().Center.ToVector2());
				// The third and fourth link slots chain the rows top to bottom: platform, then
				// allowed users and friends when Lobby is set, then password, then play. Back and
				// play both point to password in their third slot.
				UILinkPointNavigator.Points[BackButtonIndex].SetLinks(-3, PlayButtonIndex, PasswordButtonIndex, -2);
				UILinkPointNavigator.Points[PlayButtonIndex].SetLinks(BackButtonIndex, -4, PasswordButtonIndex, -2);
				if (lobbyEnabled)
				{
					UILinkPointNavigator.Points[PasswordButtonIndex].SetLinks(-3, -4, FriendsButtonIndex, PlayButtonIndex);
					UILinkPointNavigator.Points[FriendsButtonIndex].SetLinks(-3, -4, AllowedUsersButtonIndex, PasswordButtonIndex);
					UILinkPointNavigator.Points[AllowedUsersButtonIndex].SetLinks(-3, -4, PlatformMPButtonIndex, FriendsButtonIndex);
					UILinkPointNavigator.Points[PlatformMPButtonIndex].SetLinks(-3, -4, -1, AllowedUsersButtonIndex);
				}
				else
				{
					// With Lobby off, the chain skips the two unshown rows and links password
					// directly to the platform row.
					UILinkPointNavigator.Points[PasswordButtonIndex].SetLinks(-3, -4, PlatformMPButtonIndex, PlayButtonIndex);
					UILinkPointNavigator.Points[PlatformMPButtonIndex].SetLinks(-3, -4, -1, PasswordButtonIndex);
				}
			}
			else
			{
				UILinkPointNavigator.SetPosition(PasswordButtonIndex, this._passwordButton.GetDimensions().ToRectangle().Center.ToVector2());
				UILinkPointNavigator.SetPosition(BackButtonIndex, this._backButton.GetDimensions().ToRectangle().Center.ToVector2());
				UILinkPointNavigator.SetPosition(PlayButtonIndex, this._hostButton.GetDimensions().ToRectangle().Center.ToVector2());
				if (UILinkPointNavigator.CurrentPoint < PasswordButtonIndex || UILinkPointNavigator.CurrentPoint > PlayButtonIndex)
				{
					UILinkPointNavigator.ChangePoint(PasswordButtonIndex);
				}
				// Without Steam, password is the top row, with play below it.
				UILinkPointNavigator.Points[PasswordButtonIndex].SetLinks(-3, -4, -1, PlayButtonIndex);
				UILinkPointNavigator.Points[BackButtonIndex].SetLinks(-3, PlayButtonIndex, PasswordButtonIndex, -2);
				UILinkPointNavigator.Points[PlayButtonIndex].SetLinks(BackButtonIndex, -4, PasswordButtonIndex, -2);
			}
		}
	}
}
