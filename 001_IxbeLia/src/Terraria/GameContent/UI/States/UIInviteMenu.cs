/*
 * Builds and runs an in-game invite screen. It shows the current world's name, icon, difficulty,
 * size and player count above a wrapped text block that explains how others can join: platform
 * invites, the server address and port, LAN broadcasting and the password. OnActivate rebuilds the
 * whole element tree through InitializePage and then fills in the text. After that, PreUpdate
 * compares live network state against cached flags each tick, attaches or detaches the invite,
 * copy and visibility buttons, and redoes the layout when server info appears or disappears. The
 * visibility button flips ShowIPs, which masks address, port and password with asterisks, while
 * Draw adds hover tooltips and refreshes gamepad link points every frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content;
using ReLogic.OS;
using Terraria.Audio;
using Terraria.GameContent.UI.Elements;
using Terraria.ID;
using Terraria.Localization;
using Terraria.Net.Sockets;
using Terraria.Social;
using Terraria.UI;
using Terraria.UI.Chat;
using Terraria.UI.Gamepad;
using Terraria.GameInput;
using System.Net.Sockets;
using System.Net;

namespace Terraria.GameContent.UI.States
{
	public class UIInviteMenu : UIState, IHaveBackButtonCommand
	{
		/// <summary>
		/// Gamepad link point IDs for the four focusable controls. SetupGamepadPoints positions and
		/// links them, and OnActivate picks the first one to focus.
		/// </summary>
		private const int ShowButtonIndex = 3000;
		private const int CopyButtonIndex = 3001;
		private const int BackButtonIndex = 3002;
		private const int InviteButtonIndex = 3003;

		private UITextPanel<LocalizedText> _inviteButton;
		private UITextPanel<LocalizedText> _backButton;
		private UIText _descriptionText;
		private UIColoredImageButton _copyButton;
		private UIColoredImageButton _visButton;

		private UIPanel _worldBacking;
		private UIImage _worldDivider;
		private UIText _worldName;
		private UIElement _worldIcon;

		private UIPanel _worldModeBacking;
		private UIPanel _worldSizeBacking;
		private UIPanel _playerCountBacking;
		private UIText _worldMode;
		private UIText _worldSize;
		private UIText _playerCount;
		/// <summary>
		/// Text assembled by RefreshServerText and pushed into _descriptionText by
		/// UpdateTextAndResize.
		/// </summary>
		private string CachedString;

		/// <summary>
		/// These flags record which optional controls are currently attached. They start true
		/// because InitializePage attaches the invite, copy and visibility buttons unconditionally,
		/// so PreUpdate only has to detach or reattach them when live state differs.
		/// </summary>
		private bool hasInviteButton = true;
		private bool hasServerInfo = true;
		private bool hidePasswords = true;
		private Asset<Texture2D> _dividerTexture;
		private Asset<Texture2D> _innerPanelTexture;

		/// <summary>
		/// State of the animated zenith icon: a tick counter, the row shown (0-15) and the column
		/// shown (0-6) from a 7 by 16 sheet.
		/// </summary>
		protected int _glitchFrameCounter;
		protected int _glitchFrame;
		protected int _glitchVariation;

		private UIElement _outerContainer;
		private UIElement _backPanel;
		private UIElement _container;
		private UIList _list;
		private UIScrollbar _scrollBar;
		private bool _isScrollbarAttached;

		/// <summary>
		/// Recomputed on every access, so each read checks Main and the connection again.
		/// IsLocalIp's one-entry memo keeps repeated checks of the same address cheap.
		/// </summary>
		private bool HasServerInfo => NetClient_DisplayPortMapping();
		/// <summary>
		/// False when no social network layer is present, so callers need no separate null check
		/// before using SocialAPI.Network.
		/// </summary>
		private bool CanInvite => SocialAPI.Network != null && SocialAPI.Network.CanInvite();

		public bool DisplayInvite;
		private UISlicedImage _frame;
		/// <summary>
		/// When false, RefreshServerText replaces address, port and password with asterisks.
		/// OnActivate sets it from Main.HidePassword and the visibility button toggles it.
		/// </summary>
		public bool ShowIPs = true;
		public bool DisplayHideShow;

		/// <summary>
		/// Drives the zenith icon from GetIconElement's OnUpdate hook. Frame 0 lingers for a random
		/// 15 to 120 ticks, every other frame advances after 3 ticks, and the row wraps through 16
		/// frames. At frames 4, 8 and 12 there is a one-in-three chance of switching to a random
		/// column from 0 to 6. The element is cast to UIImageFramed, which matches the type
		/// GetIconElement attaches this handler to.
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
			// Random.Next excludes its upper bound, so the + 1 makes maxWait inclusive. The threshold
			// is drawn again on every tick, not once per frame.
			if (++_glitchFrameCounter >= Main.rand.Next(minWait, maxWait + 1))
			{
				_glitchFrameCounter = 0;
				_glitchFrame = (_glitchFrame + 1) % 16;
				if (_glitchFrame == 4 || _glitchFrame == 8 || _glitchFrame == 12)
				{
					if (Main.rand.Next(3) == 0)
					{
						_glitchVariation = Main.rand.Next(7);
					}
				}
			}
			(affectedElement as UIImageFramed).SetFrame(7, 16, _glitchVariation, _glitchFrame, 0, 0);
		}

		/// <summary>
		/// One-entry memo shared by all instances. IsLocalIp returns lastRequestResult without
		/// parsing when called with the same string as the previous call.
		/// </summary>
		private static string lastRequest;
		private static bool lastRequestResult;

        public static bool IsLocalIp(string serverAddress)
        {

            if (lastRequest == serverAddress)
            {
                return lastRequestResult;
            }

            // The key is stored before classification, so every exit path below must set
            // lastRequestResult to keep the memo consistent with it.
            lastRequest = serverAddress;

            if (!IPAddress.TryParse(serverAddress, out IPAddress ip))
            {
                lastRequestResult = false;
                return false;
            }

            // GetAddressBytes yields 4 bytes for IPv4 and 16 for IPv6, so the index checks below
            // stay in range for either family.
            var address = ip.GetAddressBytes();
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                lastRequestResult = (address[0] == 10)
                     || (address[0] == 172 && (address[1] >= 16 && address[1] <= 31))
                     || (address[0] == 192 && address[1] == 168)
                     || (address[0] == 127)
                     || (address[0] == 169 && address[1] == 254);
            }
            else if (ip.AddressFamily == AddressFamily.InterNetworkV6)
            {
                lastRequestResult = ip.IsIPv6LinkLocal
                     || ip.Equals(IPAddress.IPv6Loopback)
                     || ((address[0] & 0xFE) == 0xFC)
                     || (address[0] == 0xFE && (address[1] & 0xC0) == 0x80);
            }
            else
            {
                lastRequestResult = false;
            }
            return lastRequestResult;
        }

        /// <summary>
        /// Decides whether an address is worth showing. It returns true when the server reported a
        /// remote IP, or when the connection is not a SocialSocket and IsLocalIp says the typed
        /// server address is not local. HasServerInfo forwards here, so this gates the copy button,
        /// the address line and the taller header.
        /// </summary>
        public bool NetClient_DisplayPortMapping()
        {
            bool result = Main.ServerHasRemoteIP;
            if (!result)
            {
                if (!(Netplay.Connection.Socket is SocialSocket) && IsLocalIp(Netplay.ServerIPText) == false)
                {
                    result = true;
                }
            }
            return result;
		}

		/// <summary>
		/// Returns the server-reported remote address when one exists, and otherwise the text used
		/// to connect. GetServerPort tests the same flag, so address and port come from the same
		/// source.
		/// </summary>
		public string GetServerAddress()
		{
			if (Main.ServerHasRemoteIP)
			{
				return Main.ServerRemoteIP.ToString();
			}
			return Netplay.ServerIPText;
		}

		public int GetServerPort()
		{
			if (Main.ServerHasRemoteIP)
			{
				return Main.ServerRemotePort;
			}
			return Netplay.ListenPort;
		}

		/// <summary>
		/// Runs each tick and syncs the attached controls with live state. It acts only when a
		/// cached flag differs, so children are not appended twice. Removing the invite button
		/// recenters Back at HAlign 0.5, and restoring it moves Back to the left edge again. A
		/// change in server info also rebuilds the text and height through UpdateTextAndResize.
		/// </summary>
		public override void PreUpdate()
		{
			base.PreUpdate();
			if (hasInviteButton != CanInvite)
			{
				hasInviteButton = CanInvite;
				if (hasInviteButton)
				{
					_outerContainer.Append(_inviteButton);
					_backButton.HAlign = 0f;
				}
				else
				{
					_outerContainer.RemoveChild(_inviteButton);
					_backButton.HAlign = 0.5f;
				}
			}
			if (hasServerInfo != HasServerInfo)
			{
				hasServerInfo = HasServerInfo;
				if (hasServerInfo)
				{
					_frame.Append(_copyButton);
				}
				else
				{
					_frame.RemoveChild(_copyButton);
				}
				UpdateTextAndResize();
			}
			// The visibility toggle appears only when password hiding is on and there is something
			// to hide, either an address or a password.
			bool showVisibilityButton = Main.HidePassword && (hasServerInfo || Main.ServerHasPassword);
			if (hidePasswords != showVisibilityButton)
			{
				hidePasswords = showVisibilityButton;
				if (showVisibilityButton)
				{
					_frame.Append(_visButton);
				}
				else
				{
					_frame.RemoveChild(_visButton);
				}
			}
			// With the copy button present, the visibility button sits 44 px in from the right
			// edge, beside it. Otherwise it moves to -8, the copy button's slot.
			if (showVisibilityButton)
			{
				if (hasServerInfo)
				{
					_visButton.Left = StyleDimension.FromPixelsAndPercent(-44f, 0f);
				}
				else
				{
					_visButton.Left = StyleDimension.FromPixelsAndPercent(-8f, 0f);
				}
			}
		}

		/// <summary>
		/// Rebuilds CachedString from scratch as newline-separated lines. A separator is added only
		/// after a non-empty prefix, so the text has no leading or doubled newline. The possible
		/// lines, in order, are: platform play; then one of the address, no-IP or refresh-UPnP
		/// messages; then LAN broadcasting; then the password. For a host with invites available, a
		/// password set, UPnP off and netMode not 1, the result is three lines: platform play, LAN
		/// broadcasting, password.
		/// </summary>
		public void RefreshServerText()
		{
			CachedString = string.Empty;
			bool showAddress = false;
			bool noAddress = false;
			// Address details are considered only when Main.netMode is 1. Otherwise showAddress
			// and noAddress both stay false, and of the middle branches only the UPnP refresh one
			// can apply.
			if (Main.netMode == 1)
			{
				showAddress = NetClient_DisplayPortMapping();
				noAddress = !showAddress;
			}
			if (CanInvite)
			{
				CachedString += Language.GetTextValue("Crossplay.PlatformPlay");
			}
			bool isHost = Main.countsAsHostForGameplay[Main.myPlayer];
			bool flag4 = false;
			if (showAddress)
			{
				if (!string.IsNullOrEmpty(CachedString))
				{
					CachedString += "\n";
				}
				string address = GetServerAddress();
				string port = GetServerPort().ToString();
				// Masking keeps lengths: each character becomes one asterisk, so a four-digit port
				// shows as ****.
				if (!ShowIPs)
				{
					string masked = string.Empty;
					for (int i = 0; i < address.Length; i++)
					{
						masked += "*";
					}
					address = masked;
					masked = string.Empty;
					for (int j = 0; j < port.Length; j++)
					{
						masked += "*";
					}
					port = masked;
				}
				CachedString += Language.GetTextValue("Crossplay.RemoteServerIPText", address, port);
			}
			else if (Netplay.UseUPNP & noAddress & isHost)
			{
				if (!flag4)
				{
					if (!string.IsNullOrEmpty(CachedString))
					{
						CachedString += "\n";
					}
					CachedString += Language.GetTextValue("Crossplay.RemoteServerNoIP");
				}
			}
			else if (Netplay.UseUPNP & isHost && !flag4)
			{
				if (!string.IsNullOrEmpty(CachedString))
				{
					CachedString += "\n";
				}
				CachedString += Language.GetTextValue("Crossplay.RemoteServerRefreshUPNP");
			}
			// LAN broadcasting is mentioned for the host, and also whenever Main.LocalModeServer
			// is set.
			if (isHost || Main.LocalModeServer)
			{
				if (!string.IsNullOrEmpty(CachedString))
				{
					CachedString += "\n";
				}
				CachedString += Language.GetTextValue("Crossplay.BroadcastingOnLAN");
			}
			// Without a password the text ends here, and the trailing separator and password line
			// are skipped.
			if (!Main.ServerHasPassword)
			{
				return;
			}
			if (!string.IsNullOrEmpty(CachedString))
			{
				CachedString += "\n";
			}
			// The password is masked the same way as the address, one asterisk per character.
			string password = Netplay.ServerPassword;
			if (!ShowIPs)
			{
				string maskedPassword = string.Empty;
				for (int k = 0; k < password.Length; k++)
				{
					maskedPassword += "*";
				}
				password = maskedPassword;
			}
			CachedString += Language.GetTextValue("Crossplay.RemoteServerPassword", password);
		}

		private void UpdateText()
		{
		}

		/// <summary>
		/// Refreshes the text, then sizes the outer container. The height is 110 px for the button
		/// strip, plus the description's minimum height capped at 160, plus a header allowance of
		/// 104, or 124 when server info or a password is present. A description 80 px tall with
		/// server info gives 110 + 80 + 124 = 314.
		/// </summary>
		private void UpdateTextAndResize()
		{
			RefreshServerText();
			_descriptionText.SetText(CachedString);
			float headerHeight = 104f;
			if (HasServerInfo || Main.ServerHasPassword)
			{
				headerHeight = 124f;
			}
			_outerContainer.Height.Set(110f + Math.Min(_descriptionText.MinHeight.Pixels, 160f) + headerHeight, 0f);
		}

		public override void OnActivate()
		{
			// Details start revealed unless password hiding is on.
			ShowIPs = !Main.HidePassword;
			// InitializePage must run first, because it creates _descriptionText and
			// _outerContainer, which UpdateTextAndResize writes to.
			InitializePage();
			UpdateTextAndResize();
			_worldName.SetText(Main.worldName);
			string sizeText = string.Empty;
			string label;
			Color color;
			// Only the four listed world widths get a named size. Any other width shows the
			// unknown-size label.
			switch (Main.maxTilesX)
			{
			case 1750:
				label = Language.GetTextValue("UI.WorldSizeTiny");
				break;
			case 4200:
				label = Language.GetTextValue("UI.WorldSizeSmall");
				break;
			case 6400:
				label = Language.GetTextValue("UI.WorldSizeMedium");
				break;
			case 8400:
				label = Language.GetTextValue("UI.WorldSizeLarge");
				break;
			default:
				label = Language.GetTextValue("UI.WorldSizeUnknown");
				break;
			}
			sizeText = label;
			label = "";
			color = Color.White;
			// GameMode 3 goes straight to the Creative label and color and ignores getGoodWorld.
			if (Main.GameMode == 3)
			{
				label = Language.GetTextValue("UI.Creative");
				color = new Color(255, 131, 193);
			}
			else
			{
				// Difficulty ladder: GameMode 1 maps to 2, GameMode 2 maps to 3, any other
				// non-creative mode stays at 1, and getGoodWorld adds one. So GameMode 2 with
				// getGoodWorld gives 4 (Legendary), and GameMode 0 with it gives 2 (Expert).
				int difficulty = 1;
				switch (Main.GameMode)
				{
				case 1:
					difficulty = 2;
					break;
				case 2:
					difficulty = 3;
					break;
				}
				if (Main.getGoodWorld)
				{
					difficulty++;
				}
				switch (difficulty)
				{
				case 2:
					label = Language.GetTextValue("UI.Expert");
					color = new Color(255, 153, 0);
					break;
				case 3:
					label = Language.GetTextValue("UI.Master");
					color = new Color(255, 38, 26);
					break;
				case 4:
					label = Language.GetTextValue("UI.Legendary");
					color = new Color(50, 205, 50);
					break;
				default:
					label = Language.GetTextValue("UI.Normal");
					break;
				}
			}
			_worldMode.SetText(label);
			_worldMode.TextColor = color;
			_worldSize.SetText(sizeText);
			// Shown as active players over Main.maxNetPlayers, for example 3/8.
			_playerCount.SetText(GetActivePlayerCount().ToString() + "/" + Main.maxNetPlayers.ToString());
			// With a gamepad, focus starts on Invite when invites are available, and on Back
			// otherwise.
			if (PlayerInput.UsingGamepadUI)
			{
				if (CanInvite)
				{
					UILinkPointNavigator.ChangePoint(InviteButtonIndex);
				}
				else
				{
					UILinkPointNavigator.ChangePoint(BackButtonIndex);
				}
			}
		}

		/// <summary>
		/// Counts non-null, active entries among the first Main.maxPlayers slots of Main.player.
		/// </summary>
		public int GetActivePlayerCount()
		{
			int count = 0;
			for (int i = 0; i < Main.maxPlayers; i++)
			{
				if (Main.player[i] != null && Main.player[i].active)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Plays a sound, then asks the social network layer to open its invite interface. It is
		/// reached through the invite button, which PreUpdate keeps attached only while CanInvite
		/// holds.
		/// </summary>
		private void OpenInviteOverlay()
		{
			SoundEngine.PlaySound(12, -1, -1, 1);
			SocialAPI.Network.OpenInviteInterface();
		}

		/// <summary>
		/// Acts only when HasServerInfo is true. The clipboard text uses the real address, port and
		/// password even when ShowIPs is false. The password variant of the text is chosen only
		/// when the server has a password.
		/// </summary>
		private void CopyInviteInfo()
		{
			if (HasServerInfo)
			{
				string invite = string.Empty;
				string address = GetServerAddress();
				string port = GetServerPort().ToString();
				if (Main.ServerHasPassword)
				{
					invite = LanguageManager.Instance.GetTextValue("Crossplay.InviteRemoteServerIPTextPassword", address, port, Netplay.ServerPassword);
				}
				else
				{
					invite = LanguageManager.Instance.GetTextValue("Crossplay.InviteRemoteServerIPText", address, port);
				}
				SoundEngine.PlaySound(12, -1, -1, 1);
				Platform.Get<IClipboard>().Value = invite;
			}
		}

		/// <summary>
		/// Builds a new element tree: a 500 px wide outer container centered on screen, holding a
		/// panel that fills all but its bottom 110 px. The header and description are stacked
		/// inside that panel, with accumulatedHeight passed by reference so the description frame
		/// knows how much height the header used. The Back and Invite buttons go in the reserved
		/// bottom strip.
		/// </summary>
		public void InitializePage()
		{
			_dividerTexture = Main.Assets.Request<Texture2D>("Images/UI/Divider", AssetRequestMode.ImmediateLoad);
			_innerPanelTexture = Main.Assets.Request<Texture2D>("Images/UI/InnerPanelBackground", AssetRequestMode.ImmediateLoad);
			UIElement outerContainer = new UIElement();
			outerContainer.Width = StyleDimension.FromPixels(500f);
			outerContainer.Height.Set(374f, 0f);
			outerContainer.HAlign = 0.5f;
			outerContainer.VAlign = 0.5f;
			_outerContainer = outerContainer;
			UIPanel container = new UIPanel();
			container.Width.Set(0f, 1f);
			container.Height.Set(-110f, 1f);
			container.BackgroundColor = new Color(33, 43, 79) * 0.8f;
			container.SetPadding(8f);
			_container = container;
			outerContainer.Append(container);
			float accumulatedHeight = 0f;
			AddWorldHeader(container, ref accumulatedHeight);
			AddDescriptionPanel(container, ref accumulatedHeight);
			MakeBackAndInviteButtons(outerContainer);
			Append(outerContainer);
		}

		/// <summary>
		/// Returns one icon per active seed flag, in the order checked, for UICyclingImage to
		/// rotate through. With no flags set, the list holds a single plain icon built with an
		/// empty seed, so it is never empty.
		/// </summary>
		protected List<Asset<Texture2D>> GetIcons()
		{
			List<Asset<Texture2D>> list = new List<Asset<Texture2D>>();
			if (Main.drunkWorld)
			{
				list.Add(GetSeedIcon("CorruptionCrimson", evilVariants: false));
			}
			if (Main.getGoodWorld)
			{
				list.Add(GetSeedIcon("FTW"));
			}
			if (Main.notTheBeesWorld)
			{
                list.Add(GetSeedIcon("NotTheBees"));
			}
			if (Main.tenthAnniversaryWorld)
			{
				list.Add(GetSeedIcon("Anniversary"));
			}
			if (Main.dontStarveWorld)
			{
				list.Add(GetSeedIcon("DontStarve"));
			}
			if (Main.remixWorld)
			{
				list.Add(GetSeedIcon("Remix"));
			}
			if (Main.noTrapsWorld)
			{
				list.Add(GetSeedIcon("Traps"));
			}
			if (Main.skyblockWorld)
			{
				list.Add(GetSeedIcon("Skyblock", hardmodeVariants: false, evilVariants: false));
			}
			if (list.Count > 0)
			{
				return list;
			}
			list.Add(GetSeedIcon(""));
			return list;
		}

		/// <summary>
		/// Composes the asset path from the base name, then Hallow in hardmode, then Crimson or
		/// Corruption, then the seed. A hardmode crimson FTW world gives
		/// Images/UI/IconHallowCrimsonFTW. Skyblock disables both variants and gives
		/// Images/UI/IconSkyblock.
		/// </summary>
		private static Asset<Texture2D> GetSeedIcon(string seed, bool hardmodeVariants = true, bool evilVariants = true)
		{
			string assetName = "Images/UI/Icon";
			if (hardmodeVariants)
			{
				assetName += (Main.hardMode ? "Hallow" : "");
			}
			if (evilVariants)
			{
				assetName += (WorldGen.crimson ? "Crimson" : "Corruption");
			}
			assetName += seed;
			return Main.Assets.Request<Texture2D>(assetName, AssetRequestMode.ImmediateLoad);
		}

		/// <summary>
		/// Zenith worlds get a single animated element cut from a 7 by 16 sheet and driven by
		/// UpdateGlitchAnimation. Other worlds get a cycling image of GetIcons. Both sit 8 px in
		/// from the left and 8 px below the current stack height.
		/// </summary>
		protected UIElement GetIconElement(float accumulatedHeight)
		{
			if (Main.zenithWorld)
			{
				Asset<Texture2D> asset = Main.Assets.Request<Texture2D>("Images/UI/IconEverythingAnimated", AssetRequestMode.ImmediateLoad);
				UIImageFramed animatedIcon = new UIImageFramed(asset, asset.Frame(7, 16))
				{
					Top = new StyleDimension(accumulatedHeight + 8f, 0f),
					Left = new StyleDimension(8f, 0f)
				};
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
		/// Lays everything out relative to the icon. The backing panel extends 8 px beyond the icon
		/// above and below. The divider runs from the icon's right edge across the panel at the
		/// icon's vertical middle. The name sits above the divider, and three info panels of 140,
		/// 140 and 100 px sit below it with 8 px gaps.
		/// </summary>
		private void AddWorldHeader(UIElement container, ref float accumulatedHeight)
		{
			_worldIcon = GetIconElement(accumulatedHeight);
			_worldBacking = new UIPanel
			{
				HAlign = 0.5f,
				VAlign = 0f,
				Width = StyleDimension.FromPixelsAndPercent(0f, 1f),
				Top = StyleDimension.FromPixels(_worldIcon.Top.Pixels - 8f),
				Height = StyleDimension.FromPixelsAndPercent(_worldIcon.Height.Pixels + 16f, 0f),
				IgnoresMouseInteraction = true
			};
			_worldDivider = new UIImage(_dividerTexture)
			{
				ScaleToFit = true,
				HAlign = 0f,
				VAlign = 0f,
				Left = StyleDimension.FromPixelsAndPercent(_worldIcon.Width.Pixels + _worldIcon.Left.Pixels, 0f),
				Width = StyleDimension.FromPixelsAndPercent(0f - _worldIcon.Width.Pixels - _worldIcon.Left.Pixels - 2f, 1f),
				Top = StyleDimension.FromPixels(_worldIcon.Top.Pixels + _worldIcon.Height.Pixels / 2f - 2f),
				Height = StyleDimension.FromPixels(4f)
			};
			_worldName = new UIText(string.Empty)
			{
				HAlign = 0f,
				VAlign = 0f,
				Width = _worldDivider.Width,
				Height = StyleDimension.FromPixelsAndPercent(64f, 0f),
				Top = StyleDimension.FromPixelsAndPercent(_worldIcon.Top.Pixels + 4f, 0f),
				Left = StyleDimension.FromPixelsAndPercent(_worldIcon.Width.Pixels + _worldIcon.Left.Pixels + 8f, 0f)
			};
			_worldName.TextOriginX = 0f;
			_worldModeBacking = new UIPanel(_innerPanelTexture, null, 6, 12)
			{
				HAlign = 0f,
				VAlign = 0f,
				Top = StyleDimension.FromPixelsAndPercent(_worldDivider.Top.Pixels + 8f, 0f),
				Left = StyleDimension.FromPixelsAndPercent(_worldIcon.Width.Pixels + _worldIcon.Left.Pixels + 8f, 0f),
				Width = StyleDimension.FromPixels(140f),
				Height = StyleDimension.FromPixels(_worldIcon.Height.Pixels / 2f - 8f)
			};
			_worldMode = new UIText(string.Empty, 0.82f)
			{
				HAlign = 0.5f,
				VAlign = 0.5f,
				Width = StyleDimension.FromPercent(1f),
				Height = StyleDimension.FromPercent(1f)
			};
			_worldMode.TextOriginY = 0.5f;
			_worldModeBacking.Append(_worldMode);
			_worldSizeBacking = new UIPanel(_innerPanelTexture, null, 6, 12)
			{
				HAlign = 0f,
				VAlign = 0f,
				Top = StyleDimension.FromPixelsAndPercent(_worldDivider.Top.Pixels + 8f, 0f),
				Left = StyleDimension.FromPixelsAndPercent(_worldModeBacking.Width.Pixels + _worldModeBacking.Left.Pixels + 8f, 0f),
				Width = StyleDimension.FromPixels(140f),
				Height = StyleDimension.FromPixels(_worldIcon.Height.Pixels / 2f - 8f)
			};
			_worldSize = new UIText(string.Empty, 0.82f)
			{
				HAlign = 0.5f,
				VAlign = 0.5f,
				Width = StyleDimension.FromPercent(1f),
				Height = StyleDimension.FromPercent(1f)
			};
			_worldSize.TextOriginY = 0.5f;
			_worldSizeBacking.Append(_worldSize);
			_playerCountBacking = new UIPanel(_innerPanelTexture, null, 6, 12)
			{
				HAlign = 0f,
				VAlign = 0f,
				Top = StyleDimension.FromPixelsAndPercent(_worldDivider.Top.Pixels + 8f, 0f),
				Left = StyleDimension.FromPixelsAndPercent(_worldSizeBacking.Width.Pixels + _worldSizeBacking.Left.Pixels + 8f, 0f),
				Width = StyleDimension.FromPixels(100f),
				Height = StyleDimension.FromPixels(_worldIcon.Height.Pixels / 2f - 8f)
			};
			_playerCount = new UIText(string.Empty, 0.82f)
			{
				HAlign = 0.5f,
				VAlign = 0.5f,
				Width = StyleDimension.FromPercent(1f),
				Height = StyleDimension.FromPercent(1f)
			};
			_playerCount.TextOriginY = 0.5f;
			_playerCountBacking.Append(_playerCount);
			container.Append(_worldBacking);
			container.Append(_worldIcon);
			container.Append(_worldDivider);
			container.Append(_worldName);
			container.Append(_worldModeBacking);
			container.Append(_worldSizeBacking);
			container.Append(_playerCountBacking);
			// Advances the running height by the backing's height (icon height plus 16), which
			// AddDescriptionPanel then subtracts from its frame.
			accumulatedHeight += _worldBacking.Height.Pixels;
		}

		/// <summary>
		/// The frame is bottom-aligned and fills the container minus the header height and a 4 px
		/// gap. It holds the wrapped description text, the copy button in the bottom-right corner,
		/// and the visibility button 44 px to its left. PreUpdate later detaches either button and
		/// shifts the visibility button as state changes.
		/// </summary>
		private void AddDescriptionPanel(UIElement container, ref float accumulatedHeight)
		{
			UISlicedImage frame = new UISlicedImage(Main.Assets.Request<Texture2D>("Images/UI/CharCreation/CategoryPanelHighlight", AssetRequestMode.ImmediateLoad))
			{
				HAlign = 0.5f,
				VAlign = 1f,
				Width = StyleDimension.FromPixelsAndPercent(0f, 1f),
				Left = StyleDimension.FromPixels(0f),
				Height = StyleDimension.FromPixelsAndPercent(-4f - accumulatedHeight, 1f)
			};
			_frame = frame;
			frame.SetSliceDepths(10);
			frame.Color = Color.LightGray * 0.7f;
			container.Append(frame);
			UIText descriptionText = new UIText(Language.GetText("UI.WorldDescriptionDefault"), 0.82f)
			{
				HAlign = 0f,
				VAlign = 0f,
				Width = StyleDimension.FromPixelsAndPercent(-20f, 1f),
				Height = StyleDimension.FromPixelsAndPercent(-10f, 1f),
				Top = StyleDimension.FromPixelsAndPercent(5f, 0f)
			};
			descriptionText.IsWrapped = true;
			descriptionText.PaddingLeft = 8f;
			descriptionText.PaddingRight = 8f;
			descriptionText.PaddingTop = 6f;
			frame.Append(descriptionText);
			_descriptionText = descriptionText;
			UIColoredImageButton copyButton = new UIColoredImageButton(Main.Assets.Request<Texture2D>("Images/UI/CharCreation/Copy", AssetRequestMode.ImmediateLoad), true)
			{
				VAlign = 1f,
				HAlign = 1f
			};
			copyButton.Left = StyleDimension.FromPixelsAndPercent(-8f, 0f);
			copyButton.Top = StyleDimension.FromPixelsAndPercent(-8f, 0f);
			copyButton.OnLeftMouseDown += new MouseEvent(CopyButton_OnLeftMouseDown);
			frame.Append(copyButton);
			_copyButton = copyButton;
			UIColoredImageButton visButton = new UIColoredImageButton(Main.Assets.Request<Texture2D>("Images/Inventory_Tick_On", AssetRequestMode.ImmediateLoad), true)
			{
				VAlign = 1f,
				HAlign = 1f
			};
			visButton.Left = StyleDimension.FromPixelsAndPercent(-44f, 0f);
			visButton.Top = StyleDimension.FromPixelsAndPercent(-8f, 0f);
			visButton.OnLeftMouseDown += new MouseEvent(VisButton_OnLeftMouseDown);
			frame.Append(visButton);
			_visButton = visButton;
		}

		private void CopyButton_OnLeftMouseDown(UIMouseEvent evt, UIElement listeningElement)
		{
			CopyInviteInfo();
		}

		/// <summary>
		/// Flipping ShowIPs takes effect only once the text is rebuilt, so UpdateTextAndResize runs
		/// immediately.
		/// </summary>
		private void VisButton_OnLeftMouseDown(UIMouseEvent evt, UIElement listeningElement)
		{
			ShowIPs = !ShowIPs;
			UpdateTextAndResize();
		}

		/// <summary>
		/// Back takes the left half minus 10 px. Invite copies Back's style and then moves to the
		/// right edge. Both get the same hover handlers.
		/// </summary>
		private void MakeBackAndInviteButtons(UIElement outerContainer)
		{
			_backButton = new UITextPanel<LocalizedText>(Language.GetText("UI.Back"), 0.7f, large: true);
			_backButton.Width.Set(-10f, 0.5f);
			_backButton.Height.Set(50f, 0f);
			_backButton.VAlign = 1f;
			_backButton.HAlign = 0f;
			_backButton.Top.Set(-45f, 0f);
			_backButton.OnMouseOver += FadedMouseOver;
			_backButton.OnMouseOut += FadedMouseOut;
			_backButton.OnLeftClick += Click_GoBack;
			outerContainer.Append(_backButton);
			_inviteButton = new UITextPanel<LocalizedText>(Language.GetText("Crossplay.InviteTitle"), 0.7f, large: true);
			_inviteButton.CopyStyle(_backButton);
			_inviteButton.HAlign = 1f;
			_inviteButton.OnMouseOver += FadedMouseOver;
			_inviteButton.OnMouseOut += FadedMouseOut;
			_inviteButton.OnLeftClick += _inviteButton_OnLeftClick;
			outerContainer.Append(_inviteButton);
		}

		private void _inviteButton_OnLeftClick(UIMouseEvent evt, UIElement listeningElement)
		{
			OpenInviteOverlay();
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

		/// <summary>
		/// Draws the tree, then a tooltip for whichever of the copy or visibility buttons is
		/// hovered. The visibility check runs second, so its text wins if both apply. The tooltip
		/// is offset 16 px from the cursor and clamped to stay on screen: on a 1920 px wide screen
		/// with 200 px of text and the cursor at x 1800, x becomes 1720.
		/// </summary>
		public override void Draw(SpriteBatch spriteBatch)
		{
			base.Draw(spriteBatch);
			string tooltip = null;
			if (HasServerInfo && _copyButton.IsMouseHovering)
			{
				tooltip = Language.GetTextValue("Crossplay.CopyInviteToClipboard");
			}
			if (HasServerInfo || Main.ServerHasPassword)
			{
				if (Main.HidePassword && _visButton.IsMouseHovering)
				{
					tooltip = ((!ShowIPs) ? Language.GetTextValue("Crossplay.ShowSessionInfo") : Language.GetTextValue("Crossplay.HideSessionInfo"));
				}
			}
			if (tooltip != null)
			{
				float x = FontAssets.MouseText.Value.MeasureString(tooltip).X;
				Vector2 position = new Vector2(Main.mouseX, Main.mouseY) + new Vector2(16f);
				if (position.Y > (float)(Main.screenHeight - 30))
				{
					position.Y = Main.screenHeight - 30;
				}
				if (position.X > (float)Main.screenWidth - x)
				{
					position.X = Main.screenWidth - x;
				}
				Utils.DrawBorderStringFourWay(spriteBatch, FontAssets.MouseText.Value, tooltip, position.X, position.Y, new Color(Main.mouseTextColor, Main.mouseTextColor, Main.mouseTextColor, Main.mouseTextColor), Color.Black, Vector2.Zero);
			}
			// Gamepad points are refreshed every frame after drawing, so they follow the current
			// layout and the set of attached buttons.
			SetupGamepadPoints(spriteBatch);
		}

		/// <summary>
		/// If the focused point belongs to a control that is currently hidden, focus falls back to
		/// Invite, or to Back when invites are unavailable. Positions are set only for the controls
		/// present. Every point's links are rebuilt from the same three flags. Back and Invite link
		/// to each other and to the copy or visibility button, and those two link to each other and
		/// to Invite or Back.
		/// </summary>
		private void SetupGamepadPoints(SpriteBatch spriteBatch)
		{
			UILinkPointNavigator.Shortcuts.BackButtonCommand = 7;
			int fallbackPoint = InviteButtonIndex;
			bool canInvite = CanInvite;
			bool hasServerInfo = HasServerInfo;
			bool showVisibilityButton = Main.HidePassword && (hasServerInfo || Main.ServerHasPassword);
			if (!canInvite)
			{
				fallbackPoint = BackButtonIndex;
			}
			if ((UILinkPointNavigator.CurrentPoint == InviteButtonIndex && !canInvite) || (UILinkPointNavigator.CurrentPoint == CopyButtonIndex && !hasServerInfo) || (UILinkPointNavigator.CurrentPoint == ShowButtonIndex && !showVisibilityButton))
			{
				UILinkPointNavigator.ChangePoint(fallbackPoint);
			}
			UILinkPointNavigator.SetPosition(BackButtonIndex, _backButton.GetDimensions().ToRectangle().Center.ToVector2());
			if (canInvite)
			{
				UILinkPointNavigator.SetPosition(InviteButtonIndex, _inviteButton.GetDimensions().ToRectangle().Center.ToVector2());
			}
			if (hasServerInfo)
			{
				UILinkPointNavigator.SetPosition(CopyButtonIndex, _copyButton.GetDimensions().ToRectangle().Center.ToVector2());
			}
			if (showVisibilityButton)
			{
				UILinkPointNavigator.SetPosition(ShowButtonIndex, _visButton.GetDimensions().ToRectangle().Center.ToVector2());
			}
			// The link from the button row goes to the copy button when present, otherwise to the
			// visibility button, and otherwise takes -1. The link from those buttons targets
			// Invite, or Back when invites are unavailable.
			int down = (hasServerInfo ? CopyButtonIndex : (showVisibilityButton ? ShowButtonIndex : (-1)));
			int right = (canInvite ? InviteButtonIndex : BackButtonIndex);
			UILinkPointNavigator.Points[BackButtonIndex].SetLinks(-3, canInvite ? InviteButtonIndex : (-4), down, -2);
			UILinkPointNavigator.Points[InviteButtonIndex].SetLinks(BackButtonIndex, -4, down, -2);
			UILinkPointNavigator.Points[CopyButtonIndex].SetLinks(showVisibilityButton ? ShowButtonIndex : (-3), -4, -1, right);
			UILinkPointNavigator.Points[ShowButtonIndex].SetLinks(-3, hasServerInfo ? CopyButtonIndex : (-4), -1, right);
		}

		private void Click_GoBack(UIMouseEvent evt, UIElement listeningElement)
		{
			GoBack();
		}

		private void GoBack()
		{
			IngameFancyUI.Close(playSound: false);
		}

		/// <summary>
		/// Back-button command from IHaveBackButtonCommand. It closes the fancy UI the same way as
		/// clicking Back, without playing a sound.
		/// </summary>
		public void HandleBackButtonUsage()
		{
			GoBack();
		}
	}
}
