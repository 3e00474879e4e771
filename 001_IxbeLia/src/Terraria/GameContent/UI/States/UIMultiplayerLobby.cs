/*
 * Builds the multiplayer lobby screen. The Join tab lists LAN servers, Steam friends' games and
 * saved dedicated servers in collapsible sections, and the Host tab lists local worlds. Each
 * frame, PreUpdate re-attaches the elements for the selected tab. On the Join tab it then calls
 * RefreshGames, which rebuilds the ServerInformation rows from ServerAutoFinder results and
 * Main.RecentServer, reusing last frame's rows when they are unchanged so their UI elements
 * survive. Each ServerInformation owns one element chosen by its EntryType: a header, a searching
 * or missing placeholder, or a server row. After drawing, the snap points of the visible rows are
 * mapped onto a grid of gamepad link points that starts at 3004.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Content;
using Steamworks;
using Terraria.Audio;
using Terraria.GameContent.UI.Elements;
using Terraria.GameInput;
using Terraria.ID;
using Terraria.IO;
using Terraria.Localization;
using Terraria.Social;
using Terraria.Social.Steam;
using Terraria.UI;
using Terraria.UI.Chat;
using Terraria.UI.Gamepad;

namespace Terraria.GameContent.UI.States
{
    /// <summary>
    /// Lobby screen state. HandleBackButtonUsage satisfies IHaveBackButtonCommand and runs the same
    /// steps as clicking the Back panel.
    /// </summary>
    public class UIMultiplayerLobby : UIState, IHaveBackButtonCommand
    {
        /// <summary>
        /// Collapsible section header for the LAN, friends and dedicated sections. A click flips
        /// the shared ServerInformation.Collapsed flag, and the lobby's Add*Games methods read that
        /// flag on the next refresh to decide whether the section's rows are listed at all.
        /// </summary>
        public class UIServerHeader : UIPanel
        {
            /// <summary>
            /// The lobby keeps this same ServerInformation in LanHeader, FriendsHeader or
            /// ServerHeader, so the Collapsed flag written here persists across the per-frame list
            /// rebuilds instead of resetting.
            /// </summary>
            private UIMultiplayerLobby.ServerInformation _data;
            private UIImage _collapseIcon;
            private UIImage _collapseIconOutline;
            /// <summary>
            /// 2x2 sprite sheet. DrawSelf takes both the expanded and the collapsed arrow frames
            /// from its column 1, and the outline image copies the chosen frame.
            /// </summary>
            private Asset<Texture2D> packButtons;

            public override void LeftMouseDown(UIMouseEvent evt)
            {
                base.LeftMouseDown(evt);
                // On every press, passes the section's numeric entry type and its current
                // collapsed state to LobbySections.Press. Mouse down comes before the click, so
                // Press sees the state from before LeftClick toggles it.
                IxbeLia.Menu.LobbySections.Press((int) this._data.TypeId, this._data.Collapsed);
            }
            
            public override void Update(GameTime gameTime)
            {
                base.Update(gameTime);
                // Reports this header's current outer rectangle to LobbySections.Track on every
                // update, keyed by the numeric entry type, so it always has the position after
                // layout.
                IxbeLia.Menu.LobbySections.Track((int) this._data.TypeId, this.GetDimensions());
            }

            /// <summary>
            /// Label colour read by DrawSelf. The hover handlers switch it between white and the
            /// yellow hover tint.
            /// </summary>
            private Color TextColor = Color.White;
            
            /// <summary>
            /// Builds the arrow icon and an outline image with the same frame on top of it. The
            /// outline starts fully transparent and only takes a colour while hovered, which gives
            /// a highlight without swapping textures. Both images ignore the mouse, so presses and
            /// clicks reach the header itself.
            /// </summary>
            public UIServerHeader(UIMultiplayerLobby.ServerInformation data)
              : base(null, null, 4, 28)
            {
                this._data = data;
                this.packButtons = Main.Assets.Request<Texture2D>("Images/UI/TexturePackButtons", AssetRequestMode.ImmediateLoad);
                this._collapseIcon = new UIImage(this.packButtons);
                // Scale 11/16 matches the IconScale given to the category tab buttons in
                // AddCategoryOptions.
                this._collapseIcon.ImageScale = 11f / 16f;
                this._collapseIcon.Frame = new Rectangle?(packButtons.Value.Frame(2, 2, 1, 0, 0, 0));
                this._collapseIcon.Left = new StyleDimension(6f, 0.0f);
                this._collapseIcon.Top = new StyleDimension(0.0f, 0.0f);
                this._collapseIcon.IgnoresMouseInteraction = true;
                var packButtonsCollapseIconOutline = Main.Assets.Request<Texture2D>("Images/UI/TexturePackButtonsOutline", AssetRequestMode.ImmediateLoad);
                this._collapseIconOutline = new UIImage(packButtonsCollapseIconOutline);
                this._collapseIconOutline.ImageScale = 11f / 16f;
                this._collapseIconOutline.Frame = new Rectangle?(packButtonsCollapseIconOutline.Value.Frame(2, 2, 1, 0, 0, 0));
                this._collapseIconOutline.Left = new StyleDimension(6f, 0.0f);
                this._collapseIconOutline.Top = new StyleDimension(0.0f, 0.0f);
                this._collapseIconOutline.IgnoresMouseInteraction = true;
                // Fully transparent, so the outline cannot be seen until SetColorsToHovered tints
                // it.
                this._collapseIconOutline.Color = new Color(0, 0, 0, 0);
                // Must run after both images exist: InitializeAppearance calls
                // SetColorsToNotHovered, which writes the outline's colour and would throw a
                // NullReferenceException if the outline were still null.
                this.InitializeAppearance();
                this.Append(this._collapseIcon);
                this.Append(this._collapseIconOutline);
            }

            private void InitializeAppearance()
            {
                this.Height.Set(38f, 0.0f);
                this.Width.Set(0.0f, 1f);
                this.SetPadding(0.0f);
                this.SetColorsToNotHovered();
                // Registers a "Play" snap point, so SetupGamepadPoints treats a header as a row
                // whose only gamepad point is in column 0.
                this.SetSnapPoint("Play", 0);
            }

            private void SetColorsToHovered()
            {
                // Hover palette. The yellow text colour is also applied to the outline, so the
                // arrow highlight matches the label.
                this.BackgroundColor = new Color(73, 94, 171);
                this.BorderColor = new Color(89, 116, 213);
                this.TextColor = new Color(255, 240, 20);
                this._collapseIconOutline.Color = new Color(255, 240, 20);
            }

            private void SetColorsToNotHovered()
            {
                // Resting palette: the base blue multiplied by 0.7. XNA colour multiplication
                // scales all four channels, alpha included, so the idle header is both dimmer and
                // partly see-through.
                this.BackgroundColor = new Color(63, 82, 151) * 0.7f;
                this.BorderColor = new Color(89, 116, 213) * 0.7f;
                this.TextColor = Color.White;
                this._collapseIconOutline.Color = new Color(0, 0, 0, 0);
            }

            public override void MouseOver(UIMouseEvent evt)
            {
                SoundEngine.PlaySound(12);
                base.MouseOver(evt);
                this.SetColorsToHovered();
            }

            public override void MouseOut(UIMouseEvent evt)
            {
                base.MouseOut(evt);
                this.SetColorsToNotHovered();
            }

            public override void LeftClick(UIMouseEvent evt)
            {
                base.LeftClick(evt);
                // When LobbySections.SwallowClick returns true for this section type, the click
                // ends here: no sound plays and the collapsed flag keeps its value.
                if (IxbeLia.Menu.LobbySections.SwallowClick((int) this._data.TypeId)) return;
                SoundEngine.PlaySound(12);
                // Flipping Collapsed takes effect on the next RefreshGames, where AddLANGames,
                // AddPlatformFriendGames and AddServerGames check it before listing any rows for
                // the section.
                this._data.Collapsed = !this._data.Collapsed;
            }

            protected override void DrawSelf(SpriteBatch spriteBatch)
            {
                // The arrow frame is chosen again on every draw from the collapsed flag, so it
                // follows the flag without any event wiring.
                if (this._data.Collapsed)
                {
                    this._collapseIcon.Frame = new Rectangle?(packButtons.Value.Frame(2, 2, 1, 1));
                    this._collapseIconOutline.Frame = new Rectangle?(packButtons.Value.Frame(2, 2, 1, 1));
                }
                else
                {
                    Rectangle rectangle = packButtons.Value.Frame(2, 2, 1, 0);
                    rectangle.Height = rectangle.Height - 1;
                    this._collapseIcon.Frame = new Rectangle?(rectangle);
                    this._collapseIconOutline.Frame = new Rectangle?(rectangle);
                }
                base.DrawSelf(spriteBatch);
                CalculatedStyle innerDimensions = this.GetInnerDimensions();
                CalculatedStyle dimensions = this._collapseIcon.GetInnerDimensions();
                // The label stays empty for any entry type other than the three header types.
                string s = string.Empty;
                if (this._data.TypeId == UIMultiplayerLobby.ServerInformation.EntryType.DedicatedHeader)
                    s = Language.GetTextValue("UI.ServerHeaderDedicated");
                else if (this._data.TypeId == UIMultiplayerLobby.ServerInformation.EntryType.FriendHeader)
                    s = Language.GetTextValue("UI.ServerHeaderFriends");
                else if (this._data.TypeId == UIMultiplayerLobby.ServerInformation.EntryType.LANHeader)
                    s = Language.GetTextValue("UI.ServerHeaderLAN");
                // A collapsed section shows how many rows it hides. For example, three saved
                // servers give the suffix " (3)". A count of zero adds nothing.
                if (this._data.Collapsed)
                {
                    int count = 0;
                    if (this._data.TypeId == UIMultiplayerLobby.ServerInformation.EntryType.DedicatedHeader)
                    {
                        // Counts the same ten Main.RecentServer slots that AddServerGames scans. A
                        // slot counts when its World name is non-empty.
                        for (int index = 0; index < 10; ++index)
                        {
                            if (!string.IsNullOrEmpty(Main.RecentServer[index].World))
                                ++count;
                        }
                    }
                    else if (this._data.TypeId == UIMultiplayerLobby.ServerInformation.EntryType.LANHeader)
                        count = ServerAutoFinder.Results.Count;
                    else if (this._data.TypeId == UIMultiplayerLobby.ServerInformation.EntryType.FriendHeader)
                        count = ServerAutoFinder.DisplayFriendResults.Count;
                    if(count > 0){
                    s += string.Format(" ({0})", count);
                    }
                }

                // The label's x is the arrow icon's horizontal centre plus 4 pixels, and its y is
                // 10 pixels below the header's inner top.
                Utils.DrawBorderString(spriteBatch, s
                  , new Vector2(dimensions.X + dimensions.Width / 2f + 4f, innerDimensions.Y + 10f)
                  , TextColor, 1f, 0f, 0f, -1);
                // LobbySections.Draw is called last, so anything it draws appears over the
                // header's label and icon.
                IxbeLia.Menu.LobbySections.Draw(spriteBatch, (int) this._data.TypeId, this.GetDimensions());
            }
        }

        /// <summary>
        /// Placeholder row for a section with nothing to list. It shows a spinning loading sprite
        /// beside a searching or occupied text. For DedicatedMissing the text is measured but only
        /// the sprite is drawn.
        /// </summary>
        public class UIServerSearching : UIPanel
        {
            private UIMultiplayerLobby.ServerInformation _data;

            /// <summary>
            /// Uses the HeaderBacking texture as its panel background. Its height is set to 96
            /// pixels, the same as a server row.
            /// </summary>
            public UIServerSearching(UIMultiplayerLobby.ServerInformation data)
              : base(Main.Assets.Request<Texture2D>(
                  "Images/UI/MultiplayerLobby/HeaderBacking", AssetRequestMode.ImmediateLoad), null, 4, 28)
            {
                this._data = data;
                this.InitializeAppearance();
            }

            private void InitializeAppearance()
            {
                this.Height.Set(96f, 0.0f);
                this.Width.Set(0.0f, 1f);
                this.SetPadding(0.0f);
                this.BackgroundColor = new Color(0, 0, 0);
                this.BorderColor = new Color(0, 0, 0);
                this.SetSnapPoint("Play", 0);
            }

            protected override void DrawSelf(SpriteBatch spriteBatch)
            {
                CalculatedStyle innerDimensions = this.GetInnerDimensions();
                string s = string.Empty;
                if (this._data.TypeId == UIMultiplayerLobby.ServerInformation.EntryType.FriendSearching)
                    s = Language.GetTextValue("UI.SearchingFriends");
                else if (this._data.TypeId == UIMultiplayerLobby.ServerInformation.EntryType.LANSearching)
                    s = ServerAutoFinder.Stage != ServerAutoFinder.ServerAutoFinderStage.SettingUp
                        ? Language.GetTextValue("UI.SearchingLAN")
                        : Language.GetTextValue("UI.LANOccupied");
                else if (this._data.TypeId == UIMultiplayerLobby.ServerInformation.EntryType.DedicatedMissing)
                    s = Language.GetTextValue("UI.DedicatedMissing");
                int ticksPerFrame = 3;
                int frameCount = 19;
                // The sprite advances one frame every 3 ticks through the 19 frames of the
                // LoadingSunflower sheet, driven by the shared static _frame counter. For example,
                // with _frame 100: 100 % 57 = 43, and 43 / 3 = 14.
                int frameY = UIMultiplayerLobby._frame % (ticksPerFrame * frameCount) / ticksPerFrame;
                Texture2D verticalFramingTexture = TextureAssets.LoadingSunflower.Value;
                // The +10 offset shifts the row at which the cycle starts, and the modulo keeps
                // the result between 0 and 18. Continuing the example, (14 + 10) % 19 = 5 is the
                // row drawn.
                Rectangle rectangle = verticalFramingTexture.Frame(1, frameCount, 0, (frameY + 10) % frameCount);
                float scale = 0.5f;
                float width = FontAssets.MouseText.Value.MeasureString(s).X;
                float textOffset = 0.0f;
                if (this._data.TypeId != UIMultiplayerLobby.ServerInformation.EntryType.DedicatedMissing)
                {
                    // The sprite is drawn at half scale. The text is pushed right by half the
                    // frame width plus a 4-pixel gap, and the measured block width grows by the
                    // same amount, so sprite and text are centred together.
                    textOffset = (float) rectangle.Width * scale + 4f;
                    width += textOffset;
                }
                // The block starts at the panel centre minus half the combined width. The sprite
                // is drawn 4 pixels higher than the text so their centres line up roughly.
                float x = innerDimensions.X + innerDimensions.Width / 2f;
                float halfWidth = width / 2f;
                Vector2 zero = Vector2.Zero;
                if (this._data.TypeId != UIMultiplayerLobby.ServerInformation.EntryType.DedicatedMissing)
                {
                    Utils.DrawBorderString(spriteBatch, s
                      , new Vector2(x - halfWidth + textOffset, innerDimensions.Y + innerDimensions.Height / 2f - 10f), Color.White);
                }
                spriteBatch.Draw(verticalFramingTexture, new Vector2(x - halfWidth, innerDimensions.Y + innerDimensions.Height / 2f - 14f),
                  new Rectangle?(rectangle), Color.White, 0.0f, zero, scale, SpriteEffects.None, 0.0f);
            }
        }

        /// <summary>
        /// One row for a LAN, friend or saved dedicated server. It has a world icon, a strip of
        /// small buttons along the bottom that share one hover label, and three info panels for
        /// game mode, world size and host. Dedicated rows add favourite, rename, peek-join and
        /// delete buttons. Friend rows show up to four friend avatar buttons.
        /// </summary>
        public class UIServerEntry : UIPanel
        {
            private Asset<Texture2D> _dividerTexture;
            private Asset<Texture2D> _innerPanelTexture;
            private UIElement _worldIcon;
            private UIText _buttonLabel;
            private UIText _deleteButtonLabel;
            private Asset<Texture2D> _buttonCloudActiveTexture;
            private Asset<Texture2D> _buttonCloudInactiveTexture;
            private Asset<Texture2D> _buttonFavoriteActiveTexture;
            private Asset<Texture2D> _buttonFavoriteInactiveTexture;
            private Asset<Texture2D> _buttonPlayTexture;
            private Asset<Texture2D> _buttonSeedTexture;
            private Asset<Texture2D> _buttonRenameTexture;
            private Asset<Texture2D> _buttonFriendTexture;
            private Asset<Texture2D> _buttonDeleteTexture;
            private Asset<Texture2D> _hasBeenPlayedByActivePlayerTexture;
            private Asset<Texture2D> _isNewlyGeneratedTexture;
            private UIImageButton _deleteButton;
            private UIImageButton _favoriteButton;
            /// <summary>
            /// Avatar buttons, built only for FriendGame rows. The constructor does not append
            /// them; UpdateFriends appends only as many as there are friends playing.
            /// </summary>
            private UIImageButton _friend1;
            private UIImageButton _friend2;
            private UIImageButton _friend3;
            private UIImageButton _friend4;
            private UIImage _friend1Image;
            private UIImage _friend2Image;
            private UIImage _friend3Image;
            private UIImage _friend4Image;
            private UIMultiplayerLobby.ServerInformation _data;
            /// <summary>
            /// Number of friend buttons currently appended as children, from 0 to 4. UpdateFriends
            /// compares it with the desired count and adds or removes the difference.
            /// </summary>
            private int activeFriendCount;
            /// <summary>
            /// Read from the shared ServerInformation each time, so it always reflects the latest
            /// Setup.
            /// </summary>
            public bool IsFavorite => this._data.Favorite;

            /// <summary>
            /// Builds the icon asset path from the flags. Skyblock alone selects IconSkyblock.
            /// Otherwise the path is "Images/UI/Icon", then "Hallow" when hard mode, then
            /// "Corruption" or "Crimson", then the seed suffix. For example, hard mode with crimson
            /// and no seed gives Images/UI/IconHallowCrimson. The load is immediate, so the UIImage
            /// can size itself from the texture.
            /// </summary>
            public static Asset<Texture2D> GetSeedIcon(bool hardMode, bool corruption, bool skyblock, String seed = "")
            {
                string assetName = !skyblock ? "Images/UI/Icon" + (hardMode ? "Hallow" : "") + (corruption ? "Corruption" : "Crimson") + seed : "Images/UI/IconSkyblock";
                return Main.Assets.Request<Texture2D>(assetName, AssetRequestMode.ImmediateLoad);
            }


            /// <summary>
            /// Maps slot 0 to 3 to the matching avatar image. Any other index yields null.
            /// </summary>
            private UIImage GetFriendButtonIcon(int index)
            {
                switch (index)
                {
                    case 0: return _friend1Image;
                    case 1: return _friend2Image;
                    case 2: return _friend3Image;
                    case 3: return _friend4Image;
                    default: return null;
                }
            }
            
            /// <summary>
            /// Slot-to-button lookup for UpdateFriends, which only asks for slots 0 to 3 because
            /// its count is capped at 4. Other indexes return null.
            /// </summary>
            private UIImageButton GetFriendButton(int index)
            {
                switch (index)
                {
                    case 0: return _friend1;
                    case 1: return _friend2;
                    case 2: return _friend3;
                    case 3: return _friend4;
                    default: return null;
                }
            }
            
            /// <summary>
            /// Keeps the avatar strip in step with the friend count; it is called on every draw of
            /// a friend row. For example, going from 1 to 3 friends appends buttons 1 and 2 and
            /// moves the hover label to 32 + 24 * 3 = 104 pixels. Dropping back to 1 removes
            /// buttons 2 and then 1. Every call also refreshes each shown avatar's image and its
            /// brightness.
            /// </summary>
            public void UpdateFriends()
            {
                // Capped at 4 because both the FriendsPlaying array and the button set have four
                // slots.
                var newCount = Math.Min(_data.FriendsPlayingCount, 4);
                if (activeFriendCount != newCount)
                {
                    if (newCount > activeFriendCount)
                    {
                        for (var i = activeFriendCount; i < newCount; ++i)
                        {
                            Append(GetFriendButton(i));
                        }
                    }
                    else
                    {
                        // Removes buttons from the highest slot down, the reverse of the order in
                        // which they were appended.
                        for (var i = activeFriendCount - 1; i >= newCount; --i)
                        {
                            GetFriendButton(i).Remove();
                        }
                    }
                    
                    activeFriendCount = newCount;
                    // The label sits right of the last visible button: 32 pixels clears the play
                    // button, and each shown avatar adds 24.
                    _buttonLabel.Left.Set(32 + 24 * newCount, 0f);
                }

                for (var i = 0; i < newCount; ++i) {
                    var icon = GetFriendButtonIcon(i);
                    // A hovered avatar is drawn at full strength and the others at 40%, so the one
                    // whose name the label shows stands out.
                    icon.Color = Color.White * (GetFriendButton(i).IsMouseHovering ? 1f : 0.4f);
                    // The image is fetched from ServerAutoFinder's friend data for that Steam id
                    // on every call, so a change in the data shows on the next draw.
                    icon.SetImage(ServerAutoFinder.GetFriendData(_data.FriendsPlaying[i]).Image);
                }
            }

            /// <summary>
            /// Textures are loaded first because every control built below reads them. Buttons run
            /// left to right in 24-pixel steps from x = 4, and the hover label is placed after the
            /// last one.
            /// </summary>
            public UIServerEntry(UIMultiplayerLobby.ServerInformation data)
            {
                this._data = data;
                LoadTextures();
                InitializeAppearance();
                // A saved dedicated server with WorldWidth 0 has no recorded world details.
                // Instead of a world icon it gets the Seed_Secret image over a PlayerBackground
                // frame.
                if (_data.TypeId == ServerInformation.EntryType.DedicatedGame && _data.WorldWidth == 0)
                {
                    this._worldIcon = new UIImage(Main.Assets.Request<Texture2D>(
                      "Images/UI/WorldCreation/Seed_Secret", AssetRequestMode.ImmediateLoad));
                    // The backing is appended before _worldIcon, so the icon is drawn on top of
                    // it.
                    Append(new UIImage(Main.Assets.Request<Texture2D>(
                        "Images/UI/PlayerBackground", AssetRequestMode.ImmediateLoad))
                    {
                        ScaleToFit = true,
                        Width = new StyleDimension(60f, 0.0f),
                        Height = new StyleDimension(58f, 0.0f),
                        Left = new StyleDimension(4f, 0.0f),
                        IgnoresMouseInteraction = true,
                    });
                }
                else
                {
                    this._worldIcon = new UIImage(
                        GetSeedIcon(_data.IsHardMode, _data.HasCorruption, _data.SkyblockWorld));
                }

                this._worldIcon.Left = new StyleDimension(4f, 0.0f);
                // Double-clicking the icon, double-clicking the panel and clicking the play button
                // all call PlayGame. PlayGame only acts when the subscribed element is the event's
                // target.
                this._worldIcon.OnLeftDoubleClick += this.PlayGame;
                Append(this._worldIcon);
                float left = 4f;
                var playButton = new UIImageButton(_buttonPlayTexture);
                playButton.VAlign = 1f;
                playButton.Left.Set(left, 0.0f);
                playButton.OnLeftClick += this.PlayGame;
                this.OnLeftDoubleClick += this.PlayGame;
                playButton.OnMouseOver += this.PlayMouseOver;
                playButton.OnMouseOut += this.ButtonMouseOut;
                playButton.SetSnapPoint("Play", 0);
                this.Append(playButton);
                // Each small button takes 24 pixels. On dedicated rows, play is at 4, favourite at
                // 28, rename at 52 and peek at 76.
                left += 24f;
                if (_data.TypeId == ServerInformation.EntryType.DedicatedGame)
                {
                    // The favourite state at construction picks the starting texture and
                    // visibility. DrawSelf applies both again every frame, so they follow later
                    // changes.
                    this._favoriteButton = new UIImageButton(
                        data.Favorite ? _buttonFavoriteActiveTexture : _buttonFavoriteInactiveTexture);
                    this._favoriteButton.VAlign = 1f;
                    this._favoriteButton.Left.Set(left, 0.0f);
                    this._favoriteButton.OnLeftClick += new UIElement.MouseEvent(this.FavoriteButtonClick);
                    this._favoriteButton.OnMouseOver += new UIElement.MouseEvent(this.FavoriteMouseOver);
                    this._favoriteButton.OnMouseOut += new UIElement.MouseEvent(this.ButtonMouseOut);
                    // An idle favourite button shows at 0.8 visibility and a non-favourite at 0.4,
                    // so a favourite stands out without hovering.
                    this._favoriteButton.SetVisibility(1f, (data.Favorite ? 0.8f : 0.4f));
                    this._favoriteButton.SetSnapPoint("Favorite", 0);
                    Append(this._favoriteButton);
                    left += 24f;
                    var renameButton = new UIImageButton(this._buttonRenameTexture);
                    renameButton.VAlign = 1f;
                    renameButton.Left.Set(left, 0.0f);
                    renameButton.OnLeftClick += new UIElement.MouseEvent(this.RenameButtonClick);
                    renameButton.OnMouseOver += new UIElement.MouseEvent(this.RenameMouseOver);
                    renameButton.OnMouseOut += new UIElement.MouseEvent(this.ButtonMouseOut);
                    renameButton.SetSnapPoint("Rename", 0);
                    this.Append(renameButton);
                    left += 24f;
                    // PeekJoinButton takes its x offset in its constructor. Its click calls
                    // PeekGame, which joins with the peek flag set.
                    var newButton = new IxbeLia.Menu.PeekJoinButton(left);
                    newButton.OnLeftClick += new UIElement.MouseEvent(this.PeekGame);
                    newButton.OnMouseOver += new UIElement.MouseEvent(this.PeekMouseOver);
                    newButton.OnMouseOut += new UIElement.MouseEvent(this.ButtonMouseOut);
                    this.Append(newButton);
                    left += 24f;
                    this._deleteButton = new UIImageButton(this._buttonDeleteTexture);
                    this._deleteButton.VAlign = 1f;
                    // The delete button sits in the bottom-right corner, away from the left-hand
                    // strip.
                    this._deleteButton.HAlign = 1f;
                    // The click handler is attached only when the row was not a favourite at
                    // construction. DeleteButtonClick also checks Favorite itself. Toggling a
                    // favourite changes the data that IsSame compares, so the next refresh builds
                    // a new row with matching wiring.
                    if (!data.Favorite)
                        this._deleteButton.OnLeftClick += new UIElement.MouseEvent(this.DeleteButtonClick);
                    this._deleteButton.OnMouseOver += new UIElement.MouseEvent(this.DeleteMouseOver);
                    this._deleteButton.OnMouseOut += new UIElement.MouseEvent(this.DeleteMouseOut);
                    this._deleteButton.SetSnapPoint("Delete", 0);
                    this.Append(this._deleteButton);
                }
                else if (_data.TypeId == ServerInformation.EntryType.FriendGame)
                {
                    // All four friend buttons are built the same way. Their snap names Favorite,
                    // Cloud, Seed and Rename place the four avatars in gamepad columns 1 to 4.
                    this._friend1 = new UIImageButton(this._buttonFriendTexture);
                    this._friend1.VAlign = 1f;
                    this._friend1.Left.Set(left, 0.0f);
                    this._friend1.OnLeftClick += new UIElement.MouseEvent(this.FriendButtonClick);
                    this._friend1.OnMouseOver += new UIElement.MouseEvent(this.FriendMouseOver);
                    this._friend1.OnMouseOut += new UIElement.MouseEvent(this.ButtonMouseOut);
                    this._friend1.SetSnapPoint("Favorite", 0);
                    this._friend1Image = new UIImage();
                    this._friend1Image.AllowResizingDimensions = false;
                    this._friend1Image.ScaleToFit = true;
                    // The avatar fills its button less 4 pixels in each direction and is centred
                    // and scaled to fit.
                    this._friend1Image.Width = new StyleDimension(-4f, 1f);
                    this._friend1Image.Height = new StyleDimension(-4f, 1f);
                    this._friend1Image.VAlign = 0.5f;
                    this._friend1Image.HAlign = 0.5f;
                    this._friend1Image.Left.Set(0.5f, 0.0f);
                    this._friend1Image.IgnoresMouseInteraction = true;
                    // The image is a child of its button, so removing the button in UpdateFriends
                    // removes the avatar too.
                    this._friend1.Append(this._friend1Image);
                    left += 24f;
                    this._friend2 = new UIImageButton(this._buttonFriendTexture);
                    this._friend2.VAlign = 1f;
                    this._friend2.Left.Set(left, 0.0f);
                    this._friend2.OnLeftClick += new UIElement.MouseEvent(this.FriendButtonClick);
                    this._friend2.OnMouseOver += new UIElement.MouseEvent(this.FriendMouseOver);
                    this._friend2.OnMouseOut += new UIElement.MouseEvent(this.ButtonMouseOut);
                    this._friend2.SetSnapPoint("Cloud", 0);
                    this._friend2Image = new UIImage();
                    this._friend2Image.AllowResizingDimensions = false;
                    this._friend2Image.ScaleToFit = true;
                    this._friend2Image.Width = new StyleDimension(-4f, 1f);
                    this._friend2Image.Height = new StyleDimension(-4f, 1f);
                    this._friend2Image.VAlign = 0.5f;
                    this._friend2Image.HAlign = 0.5f;
                    this._friend2Image.Left.Set(0.5f, 0.0f);
                    this._friend2Image.IgnoresMouseInteraction = true;
                    this._friend2.Append(this._friend2Image);
                    left += 24f;
                    this._friend3 = new UIImageButton(this._buttonFriendTexture);
                    this._friend3.VAlign = 1f;
                    this._friend3.Left.Set(left, 0.0f);
                    this._friend3.OnLeftClick += new UIElement.MouseEvent(this.FriendButtonClick);
                    this._friend3.OnMouseOver += new UIElement.MouseEvent(this.FriendMouseOver);
                    this._friend3.OnMouseOut += new UIElement.MouseEvent(this.ButtonMouseOut);
                    this._friend3.SetSnapPoint("Seed", 0);
                    this._friend3Image = new UIImage();
                    this._friend3Image.AllowResizingDimensions = false;
                    this._friend3Image.ScaleToFit = true;
                    this._friend3Image.Width = new StyleDimension(-4f, 1f);
                    this._friend3Image.Height = new StyleDimension(-4f, 1f);
                    this._friend3Image.VAlign = 0.5f;
                    this._friend3Image.HAlign = 0.5f;
                    this._friend3Image.Left.Set(0.5f, 0.0f);
                    this._friend3Image.IgnoresMouseInteraction = true;
                    this._friend3.Append(this._friend3Image);
                    left += 24f;
                    this._friend4 = new UIImageButton(this._buttonFriendTexture);
                    this._friend4.VAlign = 1f;
                    this._friend4.Left.Set(left, 0.0f);
                    this._friend4.OnLeftClick += new UIElement.MouseEvent(this.FriendButtonClick);
                    this._friend4.OnMouseOver += new UIElement.MouseEvent(this.FriendMouseOver);
                    this._friend4.OnMouseOut += new UIElement.MouseEvent(this.ButtonMouseOut);
                    this._friend4.SetSnapPoint("Rename", 0);
                    this._friend4Image = new UIImage();
                    this._friend4Image.AllowResizingDimensions = false;
                    this._friend4Image.ScaleToFit = true;
                    this._friend4Image.Width = new StyleDimension(-4f, 1f);
                    this._friend4Image.Height = new StyleDimension(-4f, 1f);
                    this._friend4Image.VAlign = 0.5f;
                    this._friend4Image.HAlign = 0.5f;
                    this._friend4Image.Left.Set(0.5f, 0.0f);
                    this._friend4Image.IgnoresMouseInteraction = true;
                    this._friend4.Append(this._friend4Image);
                    // Three 24-pixel steps left the offset at 100. Subtracting 72 returns it to
                    // 28, so the label starts at 32. That is 32 + 24 * 0, where UpdateFriends also
                    // places it for zero friends, matching the starting activeFriendCount of 0.
                    left -= 72f;
                }


                // A 4-pixel gap separates the last button from the hover label. The label ends up
                // at 104 on dedicated rows and at 32 on LAN and friend rows.
                left += 4f;
                this._buttonLabel = new UIText("");
                this._buttonLabel.VAlign = 1f;
                this._buttonLabel.Left.Set(left, 0.0f);
                this._buttonLabel.Top.Set(-3f, 0.0f);
                this.Append(this._buttonLabel);
                if (_data.TypeId == ServerInformation.EntryType.DedicatedGame)
                {
                    this._deleteButtonLabel = new UIText("");
                    this._deleteButtonLabel.VAlign = 1f;
                    this._deleteButtonLabel.HAlign = 1f;
                    // The delete label sits 30 pixels in from the right edge, just left of the
                    // right-aligned delete button.
                    this._deleteButtonLabel.Left.Set(-30f, 0.0f);
                    this._deleteButtonLabel.Top.Set(-3f, 0.0f);
                    this.Append(this._deleteButtonLabel);
                }
            }

            /// <summary>
            /// Every texture is loaded immediately, so the buttons built in the constructor can
            /// size themselves at once.
            /// </summary>
            private void LoadTextures()
            {
                this._dividerTexture = Main.Assets.Request<Texture2D>(
                    "Images/UI/Divider", AssetRequestMode.ImmediateLoad);
                this._innerPanelTexture = Main.Assets.Request<Texture2D>(
                    "Images/UI/InnerPanelBackground", AssetRequestMode.ImmediateLoad);
                this._buttonCloudActiveTexture = Main.Assets.Request<Texture2D>(
                    "Images/UI/ButtonCloudActive", AssetRequestMode.ImmediateLoad);
                this._buttonCloudInactiveTexture = Main.Assets.Request<Texture2D>(
                    "Images/UI/ButtonCloudInactive", AssetRequestMode.ImmediateLoad);
                this._buttonFavoriteActiveTexture = Main.Assets.Request<Texture2D>(
                    "Images/UI/ButtonFavoriteActive", AssetRequestMode.ImmediateLoad);
                this._buttonFavoriteInactiveTexture = Main.Assets.Request<Texture2D>(
                    "Images/UI/ButtonFavoriteInactive", AssetRequestMode.ImmediateLoad);
                this._buttonPlayTexture = Main.Assets.Request<Texture2D>(
                    "Images/UI/ButtonPlay", AssetRequestMode.ImmediateLoad);
                this._buttonSeedTexture = Main.Assets.Request<Texture2D>(
                    "Images/UI/ButtonSeed", AssetRequestMode.ImmediateLoad);
                this._buttonRenameTexture = Main.Assets.Request<Texture2D>(
                    "Images/UI/ButtonRename", AssetRequestMode.ImmediateLoad);
                this._buttonDeleteTexture = Main.Assets.Request<Texture2D>(
                    "Images/UI/ButtonDelete", AssetRequestMode.ImmediateLoad);
                this._hasBeenPlayedByActivePlayerTexture = Main.Assets.Request<Texture2D>(
                    "Images/UI/IconPlayedBefore", AssetRequestMode.ImmediateLoad);
                this._isNewlyGeneratedTexture = Main.Assets.Request<Texture2D>(
                    "Images/UI/IconNewlyGenerated", AssetRequestMode.ImmediateLoad);
                this._buttonFriendTexture = Main.Assets.Request<Texture2D>(
                    "Images/UI/ButtonBacking", AssetRequestMode.ImmediateLoad);
            }


            /// <summary>
            /// The row is 96 pixels high and 24 pixels narrower than its list, and is offset 12
            /// pixels from the left, leaving 12 pixels of margin on each side.
            /// </summary>
            private void InitializeAppearance()
            {
                this.Height.Set(96f, 0.0f);
                this.Width.Set(-24f, 1f);
                this.Left = new StyleDimension(12f, 0f);
                this.SetPadding(6f);
                this.SetColorsToNotHovered();
            }

            private void SetColorsToHovered()
            {
                this.BackgroundColor = new Color(73, 94, 171);
                this.BorderColor = new Color(89, 116, 213);
            }

            private void SetColorsToNotHovered()
            {
                this.BackgroundColor = new Color(63, 82, 151) * 0.7f;
                this.BorderColor = new Color(89, 116, 213) * 0.7f;
            }

            private void RenameMouseOver(UIMouseEvent evt, UIElement listeningElement)
            {
                this._buttonLabel.SetText(Language.GetTextValue("UI.EditRemote"));
            }

            /// <summary>
            /// Opens the Steam overlay on the profile of the friend behind the clicked avatar. The
            /// slot is found by comparing the listening element with each of the four buttons, in
            /// the same order as FriendsPlaying.
            /// </summary>
            private void FriendButtonClick(UIMouseEvent evt, UIElement listeningElement)
            {
                SoundEngine.PlaySound(10);

                if (listeningElement == this._friend1)
                    SteamFriends.ActivateGameOverlayToUser("steamid", _data.FriendsPlaying[0]);
                if (listeningElement == _friend2)
                    SteamFriends.ActivateGameOverlayToUser("steamid", _data.FriendsPlaying[1]);
                if (listeningElement == _friend3)
                    SteamFriends.ActivateGameOverlayToUser("steamid", _data.FriendsPlaying[2]);
                if (listeningElement == _friend4)
                    SteamFriends.ActivateGameOverlayToUser("steamid", _data.FriendsPlaying[3]);
            }

            /// <summary>
            /// Shows the hovered friend's name in the shared label, using the same slot mapping as
            /// FriendButtonClick.
            /// </summary>
            private void FriendMouseOver(UIMouseEvent evt, UIElement listeningElement)
            {
                if (listeningElement == this._friend1)
                    this._buttonLabel.SetText(ServerAutoFinder.GetFriendData(_data.FriendsPlaying[0]).Name);
                if (listeningElement == this._friend2)
                    this._buttonLabel.SetText(ServerAutoFinder.GetFriendData(_data.FriendsPlaying[1]).Name);
                if (listeningElement == this._friend3)
                    this._buttonLabel.SetText(ServerAutoFinder.GetFriendData(_data.FriendsPlaying[2]).Name);
                if (listeningElement == this._friend4)
                    this._buttonLabel.SetText(ServerAutoFinder.GetFriendData(_data.FriendsPlaying[3]).Name);
            }
            
            /// <summary>
            /// The label names the action a click would take: UI.Unfavorite for a favourite and
            /// UI.Favorite otherwise.
            /// </summary>
            private void FavoriteMouseOver(UIMouseEvent evt, UIElement listeningElement)
            {
                if (_data.Favorite)
                    this._buttonLabel.SetText(Language.GetTextValue("UI.Unfavorite"));
                else
                    this._buttonLabel.SetText(Language.GetTextValue("UI.Favorite"));
            }

            private void PlayMouseOver(UIMouseEvent evt, UIElement listeningElement)
            {
                this._buttonLabel.SetText(Language.GetTextValue("UI.Join"));
            }
            
            private void PeekMouseOver(UIMouseEvent evt, UIElement listeningElement)
            {
                // This hint goes through L10n.T with an English key instead of a Language key.
                this._buttonLabel.SetText(IxbeLia.Languages.L10n.T("Peek (join without spawning)"));
            }

            /// <summary>
            /// Favourites cannot be deleted, so hovering delete on one shows the refusal text
            /// instead of the delete hint.
            /// </summary>
            private void DeleteMouseOver(UIMouseEvent evt, UIElement listeningElement)
            {
                if (_data.Favorite)
                    this._deleteButtonLabel.SetText(Language.GetTextValue("UI.CannotDeleteFavorited"));
                else
                    this._deleteButtonLabel.SetText(Language.GetTextValue("UI.Delete"));
            }

            private void DeleteMouseOut(UIMouseEvent evt, UIElement listeningElement)
            {
                this._deleteButtonLabel.SetText(string.Empty);
            }

            /// <summary>
            /// Shared by every left-hand button. Clearing the single label removes whichever hint
            /// was showing.
            /// </summary>
            private void ButtonMouseOut(UIMouseEvent evt, UIElement listeningElement)
            {
                this._buttonLabel.SetText(string.Empty);
            }

            /// <summary>
            /// Only non-favourite saved dedicated servers are removed. RealID is the RecentServer
            /// slot index that AddServerGames assigned.
            /// </summary>
            private void DeleteButtonClick(UIMouseEvent evt, UIElement listeningElement)
            {
                if (_data.Favorite || _data.TypeId != ServerInformation.EntryType.DedicatedGame)
                    return;
                Main.DeleteMPConnect(_data.RealID);
            }

            private void PlayGame(UIMouseEvent evt, UIElement listeningElement)
            {
                // Ignores the event unless the subscribed element is its target. A double-click on
                // a child such as the play button therefore does not also start a join through the
                // panel's own double-click handler.
                if (listeningElement != evt.Target)
                    return;
                this.JoinServer(false);
            }
            
            private void PeekGame(UIMouseEvent evt, UIElement listeningElement)
            {
                if (listeningElement != evt.Target)
                    return;
                this.JoinServer(true);
            }

            /// <summary>
            /// Copies the row's address, port and saved password into the global netplay state. It
            /// hands the peek flag, with the same IP and port, to PeekJoin.Request before either
            /// connection path begins. Rows that carry a session id join through the social network
            /// module; all others start a connection by address.
            /// </summary>
            private void JoinServer(bool peek)
            {
                // autoPass is true exactly when a password was saved for this row.
                Main.autoPass = !string.IsNullOrEmpty(this._data.SavedPassword);
                Netplay.ServerPassword = this._data.SavedPassword;
                Netplay.ListenPort = this._data.ServerPort;
                Main.getIP = this._data.ServerIPText;
                IxbeLia.Networking.PeekJoin.Request(peek, Main.getIP, Netplay.ListenPort);
                Main.ServerHasRemoteIP = false;
                Main.ServerHasPassword = false;
                if ((long) this._data.ExistingSession != 0L)
                {
                    // If the network module is not a NetClientSocialModule, nothing further
                    // happens, though the globals set above remain set.
                    if (!(SocialAPI.Network is NetClientSocialModule network))
                        return;
                    network.ConnectToLobby(this._data.ExistingSession, false);
                }
                else
                {
                    // Every type except DedicatedGame counts as a local-mode server here, so LAN
                    // rows, and friend rows without a session, set the flag.
                    Main.LocalModeServer = this._data.TypeId != ServerInformation.EntryType.DedicatedGame;
                    Netplay.SetRemoteIPAsync(Main.getIP);
                    Main.menuMode = 14;
                    Main.statusText = Language.GetTextValue("Net.ConnectingTo", (object) Main.getIP);
                }
            }

            /// <summary>
            /// Opens the edit flow for this server's data. When the row sits two levels below a
            /// UIList, that list is asked to update its order afterwards.
            /// </summary>
            private void RenameButtonClick(UIMouseEvent evt, UIElement listeningElement)
            {
                SoundEngine.PlaySound(10);
                Main.EditMPConnect(this._data);
                if (!(this.Parent.Parent is UIList parent))
                    return;
                parent.UpdateOrder();
            }

            private void OnFinishedSettingName(string name)
            {
                name.Trim();
                Main.menuMode = 10;
            }

            private void GoBackHere() => Main.GoToWorldSelect();

            /// <summary>
            /// Toggles the favourite in Main.RecentServer and saves it; _data is not changed here.
            /// On the next RefreshGames the new flag makes IsSame fail, so a fresh row is built
            /// with the favourite texture and delete wiring to match.
            /// </summary>
            private void FavoriteButtonClick(UIMouseEvent evt, UIElement listeningElement)
            {
                Main.RecentServer[this._data.RealID].Favorite = !Main.RecentServer[this._data.RealID].Favorite;
                Main.SaveRecent();
            }

            public override void MouseOver(UIMouseEvent evt)
            {
                base.MouseOver(evt);
                this.SetColorsToHovered();
            }

            public override void MouseOut(UIMouseEvent evt)
            {
                base.MouseOut(evt);
                this.SetColorsToNotHovered();
            }

            /// <summary>
            /// Draws a three-slice bar from the inner panel texture: an 8-pixel left cap, the
            /// middle 8-pixel slice stretched horizontally by (width - 16) / 8, and an 8-pixel
            /// right cap. For example, width 120 stretches the middle by 13 to fill 104 pixels.
            /// </summary>
            private void DrawPanel(SpriteBatch spriteBatch, Vector2 position, float width)
            {
                spriteBatch.Draw(this._innerPanelTexture.Value, position, new Rectangle?(new Rectangle(0, 0, 8, Utils.Height(_innerPanelTexture))),
                  Color.White);
                spriteBatch.Draw(this._innerPanelTexture.Value, new Vector2(position.X + 8f, position.Y),
                  new Rectangle?(new Rectangle(8, 0, 8, Utils.Height(_innerPanelTexture))), Color.White, 0.0f,
                  Vector2.Zero, new Vector2((width - 16f) / 8f, 1f), SpriteEffects.None, 0.0f);
                spriteBatch.Draw(this._innerPanelTexture.Value, new Vector2(position.X + width - 8f, position.Y),
                  new Rectangle?(new Rectangle(16, 0, 8, Utils.Height(_innerPanelTexture))), Color.White);
            }

            /// <summary>
            /// Refreshes the favourite and friend visuals, then draws the panel through base. On
            /// top it draws the world name line, a divider and three info panels laid out left to
            /// right with 5-pixel gaps: mode (120 pixels), size (120 pixels) and host (the rest of
            /// the width).
            /// </summary>
            protected override void DrawSelf(SpriteBatch spriteBatch)
            {
                if (this._data.TypeId == ServerInformation.EntryType.DedicatedGame)
                {
                    this._favoriteButton.SetImage(
                        this._data.Favorite ? _buttonFavoriteActiveTexture : _buttonFavoriteInactiveTexture);
                    this._favoriteButton.SetVisibility(1f, (this._data.Favorite ? 0.8f : 0.4f));
                }

                if (this._data.TypeId == ServerInformation.EntryType.FriendGame)
                {
                    UpdateFriends();
                }
                
                base.DrawSelf(spriteBatch);
                CalculatedStyle innerDimensions = this.GetInnerDimensions();
                CalculatedStyle dimensions = this._worldIcon.GetDimensions();
                // The text column starts at the world icon's right edge.
                float textLeft = dimensions.X + dimensions.Width;
                Color color = Color.White;
                string worldText = "";
                if (this._data.TypeId == ServerInformation.EntryType.DedicatedGame)
                {
                    // WorldWidth 0 on a saved server means no world details were recorded, so a
                    // grey placeholder name is shown.
                    if (this._data.WorldWidth == 0)
                    {
                        worldText = Language.GetTextValue("Crossplay.NewServerEntryWorldName");
                        color = new Color(155, 155, 155, 255);
                    }
                    else
                    {
                        worldText = this._data.WorldName;
                    }
                }
                else
                {
                    // Rows other than dedicated ones append the live player count, for example
                    // "Name (2/8)".
                    worldText = this._data.WorldName + " (" + this._data.CurrentPlayers + "/" + this._data.MaxPlayers + ")";
                }
                
                Utils.DrawBorderString(spriteBatch, worldText, new Vector2(textLeft + 6f, dimensions.Y - 2f),
                    color, 1f, 0.0f, 0.0f, -1);
                
                // The divider runs from the text column to the entry's right edge. Its horizontal
                // scale is that span divided by 8.
                spriteBatch.Draw(this._dividerTexture.Value, new Vector2(textLeft, innerDimensions.Y + 21f),
                    new Rectangle?(), Color.White, 0.0f, Vector2.Zero, new Vector2(((int) GetDimensions().X + (int) GetDimensions().Width - textLeft) / 8f, 1f), SpriteEffects.None, 0.0f);
                
                var panelB = new Vector2(textLeft + 6f, innerDimensions.Y + 29f);
                
                // The host panel gets the width left after the other panels: entry right edge,
                // minus the text column, minus 133, 125 and 5. For example, right edge 700 and
                // text column 100 give 700 - 100 - 263 = 337 pixels.
                float hostPanelWidth = this.GetDimensions().X + this.GetDimensions().Width - textLeft - 133f;
                hostPanelWidth -= 125f;
                hostPanelWidth -= 5f;
                
                float width = 120f;
                float modeTextMaxWidth = width - 6f;
                DrawPanel(spriteBatch, panelB, width);
                string modeText = "";
                Color color2 = Color.White;
                // Unknown dedicated worlds show "?" in grey. Otherwise GameMode 3, 2 and 1 select
                // the Creative, Master and Expert texts with their colours, and any other value,
                // including 0, reads as Normal.
                if (this._data.TypeId == ServerInformation.EntryType.DedicatedGame && this._data.WorldWidth == 0)
                {
                    modeText = "?";
                    color2 = new Color(155, 155, 155, 255);
                }
                else if (this._data.GameMode == 3)
                {
                    modeText = Language.GetTextValue("UI.Creative");
                    color2 = new Color(255, 131, 193);
                }
                else if (this._data.GameMode == 2)
                {
                    modeText = Language.GetTextValue("UI.Master");
                    color2 = new Color(255, 38, 26);
                }
                else if (this._data.GameMode == 1)
                {
                    modeText = Language.GetTextValue("UI.Expert");
                    color2 = new Color(255, 153, 0);
                }
                else
                {
                    modeText = Language.GetTextValue("UI.Normal");
                }

                float modeTextWidth = ChatManager.GetStringSize(FontAssets.MouseText.Value, modeText, Vector2.One).X;
                // The mode text shrinks only when it is wider than the panel less 6 pixels. For
                // example, a 150-pixel text in the 120-pixel panel gets scale 114 / 150 = 0.76 and
                // x = 60 - 150 * 0.76 / 2 = 3, which centres it.
                float modeTextScale = modeTextWidth > modeTextMaxWidth ? modeTextMaxWidth / modeTextWidth : 1f;
                float modeTextX = (float) ((double) width * 0.5 - (double) modeTextWidth * (double) modeTextScale * 0.5);
                Utils.DrawBorderString(spriteBatch, modeText,
                    panelB + new Vector2(modeTextX, 3f),
                    color2, modeTextScale, 0f, 0f, -1);
                panelB.X += width + 5f;
                float width2 = 120f;
                DrawPanel(spriteBatch, panelB, width2);
                // WorldSize maps the known widths to size names. Unknown dedicated worlds override
                // it with a grey "?".
                string sizeText = this._data.WorldSize;
                Color color3 = Color.White;
                if (this._data.TypeId == ServerInformation.EntryType.DedicatedGame && this._data.WorldWidth == 0)
                {
                    sizeText = "?";
                    color3 = new Color(155, 155, 155, 255);
                }

                float sizeTextWidth = FontAssets.MouseText.Value.MeasureString(sizeText).X;
                // Size text is centred at scale 1.
                float sizeTextX = (float) ((double) width2 * 0.5 - (double) sizeTextWidth * 0.5);
                Utils.DrawBorderString(spriteBatch, sizeText,
                    panelB + new Vector2(sizeTextX, 3f),
                    color3, 1f, 0.0f, 0.0f, -1);
                panelB.X += width2 + 5f;
                DrawPanel(spriteBatch, panelB, hostPanelWidth);
                string hostText = string.Empty;
                // Dedicated rows use the masked forms, so Main.HidePassword also hides their host
                // and port. LAN rows show host:port, and friend rows show only the host name.
                if (this._data.TypeId == ServerInformation.EntryType.DedicatedGame)
                    hostText = this._data.DisplayHostName + ":" + this._data.DisplayServerPort;
                else if (this._data.TypeId == ServerInformation.EntryType.LANGame)
                    hostText = this._data.HostName + ":" + this._data.ServerPort;
                else
                    hostText = this._data.HostName;
                float hostTextWidth = FontAssets.MouseText.Value.MeasureString(hostText).X;
                // Text wider than the panel less 8 pixels is cut down. It is wrapped to a width
                // that leaves room for "...", the first line is kept, the ellipsis is appended,
                // and the result is measured again for centring.
                if ((double) hostTextWidth > (double) hostPanelWidth - 8.0)
                {
                    string str = "...";
                    int lineAmount;
                    hostText = Utils.WordwrapString(hostText, FontAssets.MouseText.Value, (int) (hostPanelWidth - 8f -
                                                                                     FontAssets.MouseText.Value
                                                                                         .MeasureString(str).X), 1,
                        out lineAmount)[0];
                    hostText += str;
                    hostTextWidth = FontAssets.MouseText.Value.MeasureString(hostText).X;
                }

                float hostTextX = (float) ((double) hostPanelWidth * 0.5 - (double) hostTextWidth * 0.5);
                Utils.DrawBorderString(spriteBatch, hostText,
                    panelB + new Vector2(hostTextX, 3f),
                    Color.White, 1f, 0.0f, 0.0f, -1);
                panelB.X += hostPanelWidth + 5f;
            }
        }


        /// <summary>
        /// Data for one lobby list row, plus the UI element built for it. The lobby reuses
        /// instances across frames by matching them with IsSame, so unchanged rows keep their
        /// UIListEntry and headers keep their Collapsed state through the per-frame rebuild.
        /// </summary>
        public class ServerInformation
        {
            /// <summary>
            /// Only read for header entries, where it hides the section's rows.
            /// </summary>
            public bool Collapsed;
            /// <summary>
            /// Four fixed slots. FriendsPlayingCount says how many are filled, and the lobby copies
            /// only that many ids into the array.
            /// </summary>
            public readonly CSteamID[] FriendsPlaying = new CSteamID[4];
            /// <summary>
            /// Changing the type through Setup rebuilds UIListEntry. Other fields can change
            /// without touching the element.
            /// </summary>
            public UIMultiplayerLobby.ServerInformation.EntryType TypeId;
            /// <summary>
            /// Index into the source list: the Main.RecentServer slot for saved servers, or the
            /// position in the ServerAutoFinder results for LAN and friend games. It is also the
            /// final tie-breaker in SortEntry.
            /// </summary>
            public int RealID;
            public string WorldName;
            public int CurrentPlayers;
            public int MaxPlayers;
            /// <summary>
            /// World width in tiles. On a saved server, 0 marks missing world details and switches
            /// several displays to placeholders.
            /// </summary>
            public int WorldWidth;
            public bool HasCorruption;
            public short GameMode;
            public bool IsHardMode;
            public String ServerIPText;
            public int ServerPort;
            public string HostName;
            public bool Active;
            public bool Favorite;
            public bool IsCrossplay;
            public string SavedPassword;
            public bool SkyblockWorld;
            private static Dictionary<string, string> filteredData = new Dictionary<string, string>();
            /// <summary>
            /// Cached mask strings, rebuilt only when the length of the source text changes.
            /// </summary>
            private string _maskedHostName;
            private string _maskedServerPort;
            /// <summary>
            /// Non-zero for friend games that came with a source session. JoinServer then joins
            /// that lobby instead of connecting by address.
            /// </summary>
            public ulong ExistingSession;
            public int FriendsPlayingCount;
            /// <summary>
            /// Element shown in the lobby list, created by SetupUI from TypeId.
            /// </summary>
            public UIElement UIListEntry;

            /// <summary>
            /// When Main.HidePassword is on, returns one '*' per character of HostName; for
            /// example, a nine-character host gives "*********". The mask is cached and rebuilt
            /// only when the length differs.
            /// </summary>
            public string DisplayHostName
            {
                get
                {
                    if (Main.HidePassword)
                    {
                        if (this._maskedHostName == null || this._maskedHostName.Length != this.HostName.Length)
                            this._maskedHostName = new String('*', this.HostName.Length);
                        return this._maskedHostName;
                    }

                    return this.HostName;
                }
            }

            /// <summary>
            /// Same masking as DisplayHostName, applied to the port's decimal text; port 7777
            /// becomes "****".
            /// </summary>
            public string DisplayServerPort
            {
                get
                {
                    if (Main.HidePassword)
                    {
                        if (this._maskedServerPort == null ||
                            this._maskedServerPort.Length != this.ServerPort.ToString().Length)
                            this._maskedServerPort = new String('*', this.ServerPort.ToString().Length);
                        return this._maskedServerPort;
                    }

                    return this.ServerPort.ToString();
                }
            }

            /// <summary>
            /// Only the exact widths 1750, 4200, 6400 and 8400 get a size name. Any other value,
            /// including 0, reads as unknown.
            /// </summary>
            public string WorldSize
            {
                get
                {
                    switch (this.WorldWidth)
                    {
                        case 1750:
                            return Language.GetTextValue("UI.WorldSizeTiny");
                        case 4200:
                            return Language.GetTextValue("UI.WorldSizeSmall");
                        case 6400:
                            return Language.GetTextValue("UI.WorldSizeMedium");
                        case 8400:
                            return Language.GetTextValue("UI.WorldSizeLarge");
                        default:
                            return Language.GetTextValue("UI.WorldSizeUnknown");
                    }
                }
            }

            /// <summary>
            /// Resets the data fields for a fixed entry such as a header or placeholder. The UI
            /// element is rebuilt only when the type differs. A fresh instance starts at
            /// EntryType.None, so its first Setup with any other type always builds the element.
            /// </summary>
            public void Setup(UIMultiplayerLobby.ServerInformation.EntryType typeId)
            {
                this.WorldName = string.Empty;
                this.CurrentPlayers = 0;
                this.MaxPlayers = 0;
                this.WorldWidth = 0;
                this.ServerIPText = string.Empty;
                this.HostName = string.Empty;
                this.RealID = 0;
                this.ExistingSession = 0UL;
                this.HasCorruption = false;
                this.SkyblockWorld = false;
                this.GameMode = (short) 0;
                this.IsHardMode = false;
                this.ServerPort = 0;
                this.Active = false;
                this.Favorite = false;
                this.SavedPassword = string.Empty;
                this.IsCrossplay = false;
                if (this.TypeId == typeId)
                    return;
                this.TypeId = typeId;
                this.SetupUI();
            }

            /// <summary>
            /// True when every field Setup would write already matches, so reusing this instance
            /// changes nothing visible. A null password compares as an empty string, matching how
            /// Setup stores it. FriendsPlaying and FriendsPlayingCount are not compared; the lobby
            /// overwrites them after a match.
            /// </summary>
            public bool IsSame(string worldName, string hostName, String serverIPText, int port, int players,
                int maxPlayers, int worldWidth,
                bool corruption, short gameMode, bool hardMode, bool active, bool favorite, int realID,
                bool isCrossplay, bool skyblockWorld, string password, ulong existingSession,
                UIMultiplayerLobby.ServerInformation.EntryType typeId)
            {
                return this.TypeId == typeId && this.WorldName == worldName && this.CurrentPlayers == players &&
                       this.MaxPlayers == maxPlayers && this.WorldWidth == worldWidth &&
                       this.HasCorruption == corruption && this.GameMode == gameMode && this.IsHardMode == hardMode &&
                       this.ServerIPText == serverIPText && this.ServerPort == port && this.Active == active &&
                       this.HostName == hostName && this.Favorite == favorite && this.RealID == realID &&
                       (long) this.ExistingSession == (long) existingSession && this.IsCrossplay == isCrossplay &&
                       this.SkyblockWorld == skyblockWorld && this.SavedPassword == (password ?? string.Empty);
            }

            /// <summary>
            /// Copies every field. UIListEntry is rebuilt only when typeId differs from the current
            /// type, so an update of the same type keeps the existing element, which reads these
            /// fields on each draw.
            /// </summary>
            public void Setup(string worldName, string hostName, String serverIPText, int port, int players,
                int maxPlayers, int worldWidth, bool corruption, short gameMode, bool hardMode, bool active,
                bool favorite, int realID, bool isCrossplay, bool skyblockWorld, string password,
                ulong existingSession, UIMultiplayerLobby.ServerInformation.EntryType typeId)
            {
                this.WorldName = worldName;
                this.CurrentPlayers = players;
                this.MaxPlayers = maxPlayers;
                this.WorldWidth = worldWidth;
                this.HasCorruption = corruption;
                this.GameMode = gameMode;
                this.IsHardMode = hardMode;
                this.ServerIPText = serverIPText;
                this.ServerPort = port;
                this.Active = active;
                this.HostName = hostName;
                this.Favorite = favorite;
                this.RealID = realID;
                this.ExistingSession = existingSession;
                this.IsCrossplay = isCrossplay;
                this.SkyblockWorld = skyblockWorld;
                this.SavedPassword = password ?? string.Empty;
                if (this.TypeId == typeId)
                    return;
                this.TypeId = typeId;
                this.SetupUI();
            }

            private void OnCanceledInput()
            {
                Main.OpenMPLobbyUI();
            }

            /// <summary>
            /// The three game types get a server row and the three header types a collapsible
            /// header. Every other type, including the searching and missing placeholders and None,
            /// gets a UIServerSearching.
            /// </summary>
            private void SetupUI()
            {
                if (this.TypeId == UIMultiplayerLobby.ServerInformation.EntryType.DedicatedGame
                    || this.TypeId == UIMultiplayerLobby.ServerInformation.EntryType.FriendGame
                    || this.TypeId == UIMultiplayerLobby.ServerInformation.EntryType.LANGame)
                    this.UIListEntry = (UIElement) new UIMultiplayerLobby.UIServerEntry(this);
                else if (this.TypeId == UIMultiplayerLobby.ServerInformation.EntryType.DedicatedHeader
                         || this.TypeId == UIMultiplayerLobby.ServerInformation.EntryType.FriendHeader
                         || this.TypeId == UIMultiplayerLobby.ServerInformation.EntryType.LANHeader)
                    this.UIListEntry = (UIElement) new UIMultiplayerLobby.UIServerHeader(this);
                else
                    this.UIListEntry = (UIElement) new UIMultiplayerLobby.UIServerSearching(this);
            }

            /// <summary>
            /// For saved dedicated servers, writes the new address, port and password back to their
            /// RecentServer slot and persists them. Every type then updates its own copies.
            /// </summary>
            public void UpdateSavedInfo(string serverAddress, int serverPort, string savedPassword)
            {
                if (this.TypeId == UIMultiplayerLobby.ServerInformation.EntryType.DedicatedGame)
                {
                    Main.RecentServer[this.RealID].IP = serverAddress;
                    Main.RecentServer[this.RealID].Port = serverPort;
                    Main.RecentServer[this.RealID].Password = savedPassword;
                    Main.SaveRecent();
                }

                this.SavedPassword = savedPassword;
                this.ServerIPText = serverAddress;
                this.ServerPort = serverPort;
            }

            /// <summary>
            /// Reloads the address, port and password from the RecentServer slot, discarding
            /// unsaved edits. Entries of other types keep their values.
            /// </summary>
            public void RestoreSavedInfo()
            {
                if (this.TypeId != UIMultiplayerLobby.ServerInformation.EntryType.DedicatedGame)
                    return;
                this.ServerIPText = Main.RecentServer[this.RealID].IP;
                this.ServerPort = Main.RecentServer[this.RealID].Port;
                this.SavedPassword = Main.RecentServer[this.RealID].Password;
            }

            /// <summary>
            /// The numeric values are handed as ints to LobbySections for press, track, draw and
            /// sort comparisons.
            /// </summary>
            public enum EntryType
            {
                None,
                LANHeader,
                LANSearching,
                LANGame,
                FriendHeader,
                FriendSearching,
                FriendGame,
                DedicatedHeader,
                DedicatedGame,
                DedicatedMissing,
            }
        }
        
        /// <summary>
        /// Headers and placeholders are created once and kept in these fields, so a section's
        /// Collapsed flag persists across refreshes.
        /// </summary>
        private ServerInformation FriendsHeader;
        private ServerInformation FriendsSearching;
        private ServerInformation LanHeader;
        private ServerInformation LanSearching;
        private ServerInformation ServerHeader;
        private ServerInformation ServerNoGames;
        /// <summary>
        /// Entries produced for each section by the last refresh. At the start of the next refresh
        /// they move into avaiableList for possible reuse.
        /// </summary>
        private List<ServerInformation> FriendGames = new List<ServerInformation>();
        private List<ServerInformation> LanGames = new List<ServerInformation>();
        private List<ServerInformation> ServerGames = new List<ServerInformation>();
        /// <summary>
        /// Reuse pool. It is filled with last frame's entries, each match in NewServerInformation
        /// takes one out, and RefreshGames clears it at the end so unmatched entries are dropped.
        /// </summary>
        public List<ServerInformation> avaiableList = new List<ServerInformation>();
        /// <summary>
        /// Flat, sorted list of everything shown on the Join tab. SetupGamepadPoints also uses it
        /// as the row source.
        /// </summary>
        public List<ServerInformation> serverList = new List<ServerInformation>();
        /// <summary>
        /// Static tick counter, advanced once per PreUpdate, that drives the placeholder spinner.
        /// </summary>
        private static int _frame;
        private UIText _noServerJoinText;
        private UIList _worldList;
        private UIList _contentList;
        private UITextPanel<LocalizedText> _backPanel;
        private UIPanel _containerPanel;
        private UIScrollbar _scrollbar;
        private UIElement _outerContainer;
        /// <summary>
        /// Tracks whether each scrollbar is currently a child of the container panel, so PreUpdate
        /// appends or removes it only when that changes.
        /// </summary>
        private bool _isScrollbarAttached;
        private UIScrollbar _scrollbar2;
        private bool _isScrollbarAttached2;
        private GroupOptionButton<CatergorySelection>[] _categoryButtons;
        private CatergorySelection _selectedCategory = CatergorySelection.Join;
        /// <summary>
        /// Category whose elements RefreshListDisplay last laid out. SetupGamepadPoints reads it to
        /// choose between the server rows and the world rows.
        /// </summary>
        private CatergorySelection _visualCategory;
        private UIText _helpGlyphLeft;
        private UIText _helpGlyphRight;
        private UITextPanel<LocalizedText> _connectButton;
        private UITextPanel<LocalizedText> _newbutton;
        private UITextPanel<string> _versionButton;
        /// <summary>
        /// Gamepad link point ids: 3000 and 3001 are the Join and Host tabs, 3002 is Back, 3003 is
        /// the Connect or New button, and list points start at 3004 with six per row. The methods
        /// below use the same numbers as literals.
        /// </summary>
        private const int NewButtonIndex = 3003;
        private const int BackButtonIndex = 3002;
        private const int JoinButtonIndex = 3000;
        private const int HostButtonIndex = 3001;
        private const int ListStartIndex = 3004;

        /// <summary>
        /// Returns a pooled entry from avaiableList whose every field already matches, removing it
        /// from the pool so its existing UI element is kept. Otherwise it builds a new entry
        /// through Setup, which creates the element for its type. For example, a LAN game whose
        /// player count rose from 2 to 3 fails IsSame and gets a fresh entry.
        /// </summary>
        private ServerInformation NewServerInformation(
            string worldName,
            string hostName,
            String serverIPText,
            int port,
            int players,
            int maxPlayers,
            int worldWidth,
            bool corruption,
            short gameMode,
            bool hardMode,
            bool active,
            bool favorite,
            int realID,
            bool isCrossplay,
            bool isSkyWorld,
            string password,
            ulong existingSession,
            ServerInformation.EntryType typeId)
        {
            ServerInformation serverInformation = null;
            if (avaiableList.Count > 0)
            {
                for (int index = 0; index < avaiableList.Count; ++index)
                {
                    ServerInformation avaiableServer = avaiableList[index];
                    if (avaiableServer.IsSame(worldName, hostName, serverIPText, port, players, maxPlayers, worldWidth,
                        corruption, gameMode, hardMode, active, favorite, realID, isCrossplay, isSkyWorld, password,
                        existingSession, typeId))
                    {
                        // Removing the match means two identical results cannot both claim the
                        // same pooled entry in one refresh.
                        avaiableList.RemoveAt(index);
                        return avaiableServer;
                    }
                }
            }

            if (serverInformation == null)
                serverInformation = new ServerInformation();
            serverInformation.Setup(worldName, hostName, serverIPText, port, players, maxPlayers, worldWidth, corruption,
                gameMode, hardMode, active, favorite, realID, isCrossplay, isSkyWorld, password, existingSession,
                typeId);
            return serverInformation;
        }

        /// <summary>
        /// Fixed entries such as headers and placeholders bypass the pool and are always new. The
        /// callers create them once and keep them in fields.
        /// </summary>
        private ServerInformation NewServerInformation(ServerInformation.EntryType typeId)
        {
            ServerInformation serverInformation = new ServerInformation();
            serverInformation.Setup(typeId);
            return serverInformation;
        }

        /// <summary>
        /// Moves last frame's friend entries into the pool, then appends the friends header. Unless
        /// the section is collapsed, it also appends the friend games from
        /// ServerAutoFinder.DisplayFriendResults, or the searching placeholder when there are none.
        /// </summary>
        private void AddPlatformFriendGames()
        {
            avaiableList.AddRange(FriendGames);
            FriendGames.Clear();
            if (FriendsHeader == null)
            {
                FriendsHeader = NewServerInformation(ServerInformation.EntryType.FriendHeader);
                FriendsSearching = NewServerInformation(ServerInformation.EntryType.FriendSearching);
            }

            serverList.Add(FriendsHeader);
            if (!FriendsHeader.Collapsed)
            {
                for (int index = 0; index < ServerAutoFinder.DisplayFriendResults.Count; ++index)
                {
                    ServerAutoFinder.SearchServerResult displayFriendResult =
                        ServerAutoFinder.DisplayFriendResults[index];
                    // A friend result may have no address; its address text is then empty.
                    string serverIPText = displayFriendResult.ServerAddress != null
                        ? displayFriendResult.ServerAddress.ToString()
                        : string.Empty;
                    int serverPort = displayFriendResult.ServerPort;
                    // Friend games are marked active, not favourite, crossplay, with no password
                    // and with their source session id. RealID is the result's index.
                    ServerInformation newServerInformation = NewServerInformation(displayFriendResult.WorldName,
                        displayFriendResult.HostName, serverIPText, serverPort, displayFriendResult.NumberOfPlayers,
                        displayFriendResult.MaxPlayers, (int) displayFriendResult.WorldXSize,
                        displayFriendResult.Corruption, displayFriendResult.GameMode, displayFriendResult.HardMode, true,
                        false, index, true, displayFriendResult.SkyWorld, string.Empty,
                        displayFriendResult.SourceSession, ServerInformation.EntryType.FriendGame);
                    newServerInformation.FriendsPlayingCount = displayFriendResult.FriendsPlayingCount;
                    // Copies only the filled friend slots into the entry's four-slot array.
                    Array.Copy(displayFriendResult.FriendsPlaying, newServerInformation.FriendsPlaying, newServerInformation.FriendsPlayingCount);
                    FriendGames.Add(newServerInformation);
                }

                if (ServerAutoFinder.DisplayFriendResults.Count == 0)
                    serverList.Add(FriendsSearching);
                serverList.AddRange(FriendGames);
            }
        }

        /// <summary>
        /// Same pattern as the friends section, applied to ServerAutoFinder.Results. The
        /// placeholder is added before the loop, which then adds nothing. LAN entries carry session
        /// id 0, so JoinServer connects to them by address.
        /// </summary>
        private void AddLANGames()
        {
            avaiableList.AddRange(LanGames);
            LanGames.Clear();
            if (LanHeader == null)
            {
                LanHeader = NewServerInformation(ServerInformation.EntryType.LANHeader);
                LanSearching = NewServerInformation(ServerInformation.EntryType.LANSearching);
            }

            serverList.Add(LanHeader);
            if (!LanHeader.Collapsed)
            {
                if (ServerAutoFinder.Results.Count == 0)
                    serverList.Add(LanSearching);
                for (int index = 0; index < ServerAutoFinder.Results.Count; ++index)
                {
                    ServerAutoFinder.SearchServerResult result = ServerAutoFinder.Results[index];
                    string serverIPText = result.ServerAddress.ToString();
                    int serverPort = result.ServerPort;
                    LanGames.Add(NewServerInformation(result.WorldName, result.HostName, serverIPText, serverPort,
                        result.NumberOfPlayers, result.MaxPlayers, (int) result.WorldXSize, result.Corruption,
                        result.GameMode, result.HardMode, true, false, index, true, result.SkyWorld, string.Empty, 0UL,
                        ServerInformation.EntryType.LANGame));
                }

                serverList.AddRange(LanGames);
            }
        }

        /// <summary>
        /// Builds the saved-servers section from the ten Main.RecentServer slots. When no slot has
        /// a world name, the whole section, header included, is left out.
        /// </summary>
        private void AddServerGames()
        {
            avaiableList.AddRange(ServerGames);
            ServerGames.Clear();
            bool anySavedServer = false;
            for (int index = 0; index < 10; ++index)
            {
                if (!string.IsNullOrEmpty(Main.RecentServer[index].World))
                {
                    anySavedServer = true;
                    break;
                }
            }

            
            if (!anySavedServer)
                return;
            if (ServerHeader == null)
            {
                ServerHeader = NewServerInformation(ServerInformation.EntryType.DedicatedHeader);
                ServerNoGames = NewServerInformation(ServerInformation.EntryType.DedicatedMissing);
            }

            serverList.Add(ServerHeader);
            // A collapsed header stays listed, but no saved rows are built, so ServerGames stays
            // empty until the section is expanded.
            if (ServerHeader.Collapsed)
                return;
            bool addedSavedServer = false;
            for (int index = 0; index < 10; ++index)
            {
                if (!string.IsNullOrEmpty(Main.RecentServer[index].World))
                {
                    addedSavedServer = true;
                    // Saved slots supply their IP as both host name and address text, 0 of 16
                    // players, corruption as the inverse of the Crimson flag, and the slot index
                    // as RealID. That RealID lets favourite, delete and edit write back to the
                    // right slot.
                    ServerInformation recentServerInformation = NewServerInformation(
                        Main.RecentServer[index].World,
                        Main.RecentServer[index].IP,
                        Main.RecentServer[index].IP,
                        Main.RecentServer[index].Port,
                        0,
                        16,
                        Main.RecentServer[index].SizeX,
                        !Main.RecentServer[index].Crimson,
                        Main.RecentServer[index].GameMode,
                        Main.RecentServer[index].HardMode,
                        true,
                        Main.RecentServer[index].Favorite,
                        index,
                        true,
                        Main.RecentServer[index].SkyWorldSeed,
                        Main.RecentServer[index].Password,
                        0UL,
                        ServerInformation.EntryType.DedicatedGame);
                    ServerGames.Add(recentServerInformation);
                }
            }

            if (!addedSavedServer)
            {
                serverList.Add(ServerNoGames);
            }
            else
            {
                serverList.AddRange(ServerGames);
            }
        }

        /// <summary>
        /// Runs every PreUpdate while Join is selected. It clears the UI list, polls
        /// ServerAutoFinder, rebuilds the three sections (friends only under Steam), sorts them and
        /// adds each entry's element to the list. The pool is cleared last, so only entries rebuilt
        /// this frame survive.
        /// </summary>
        private void RefreshGames()
        {
            _contentList.Clear();
            serverList.Clear();
            ServerAutoFinder.UpdateResults();
            AddLANGames();
            if (SocialAPI.Mode == SocialMode.Steam)
                AddPlatformFriendGames();
            AddServerGames();
            serverList.Sort(SortEntry);
            foreach (ServerInformation server in serverList)
            {
                if (server.UIListEntry != null)
                {
                    // Each snap point is passed the list count before the Add call, which is the
                    // row index this element is about to take.
                    foreach (SnapPoint snapPoint in server.UIListEntry.GetSnapPoints())
                        snapPoint.ThisBellaTroHackThatChangesTheSnapPointsInfo(Vector2.Zero, Vector2.Zero,
                            this._contentList.Count);
                    this._contentList.Add(server.UIListEntry);
                }
            }

            if (serverList.Count == 0)
            {
                _noServerJoinText.SetText(Language.GetText("Crossplay.NoGameToJoin"));
            }
            else
            {
                _noServerJoinText.SetText(string.Empty);
            }

            // Recalculates layout at once, so this frame's positions and snap points match the new
            // contents before drawing.
            this._contentList.Recalculate();
            avaiableList.Clear();
        }

        /// <summary>
        /// Orders sections through LobbySections.Compare on the numeric types. Within a section,
        /// favourites come first, then ascending RealID. For example, saved slots 4 (favourite) and
        /// 1 sort as 4, then 1.
        /// </summary>
        private int SortEntry(ServerInformation a, ServerInformation b)
        {
            int cat = IxbeLia.Menu.LobbySections.Compare((int) a.TypeId, (int) b.TypeId);
            if (cat != 0) return cat;
            if (a.Favorite && !b.Favorite)
                return -1;
            if (!a.Favorite && b.Favorite)
                return 1;
            return a.RealID.CompareTo(b.RealID);
        }

        /// <summary>
        /// Selects a tab as if its button were pressed, passing a null event because
        /// ClickCategoryOption reads only the listening element. Gamepad focus then moves to that
        /// tab's link point.
        /// </summary>
        public void SetCategory(CatergorySelection newCat)
        {
            this.ClickCategoryOption(null, this._categoryButtons[(int) newCat]);
            if (this._selectedCategory == CatergorySelection.Join)
                UILinkPointNavigator.ChangePoint(3000);
            else
                UILinkPointNavigator.ChangePoint(3001);
        }

        /// <summary>
        /// Switches to the other category and moves gamepad focus to its tab point; with two
        /// categories, either direction lands on the same tab.
        /// </summary>
        public void TryMovingCategory(int direction)
        {
            switch (this._selectedCategory)
            {
                case CatergorySelection.Join:
                    this.ClickCategoryOption(null, this._categoryButtons[1]);
                    UILinkPointNavigator.ChangePoint(3001);
                    break;
                case CatergorySelection.Host:
                    this.ClickCategoryOption(null, this._categoryButtons[0]);
                    UILinkPointNavigator.ChangePoint(3000);
                    break;
            }
        }

        public enum CatergorySelection
        {
            Join,
            Host,
        }

        /// <summary>
        /// Places two 184-pixel tabs either side of the container's centre with an 8-pixel gap:
        /// their left edges sit at centre - 188 and centre + 4, at the given height. Gamepad help
        /// glyphs flank them, and a separator runs 44 pixels below their top.
        /// </summary>
        private void AddCategoryOptions(UIElement container, float accumualtedHeight)
        {
            LocalizedText[] localizedTextArray = new LocalizedText[2]
            {
                Language.GetText("UI.LobbyCategoryJoin"),
                Language.GetText("UI.LobbyCategoryHost")
            };
            // Left as nulls, so neither tab has a description.
            LocalizedText[] descriptions = new LocalizedText[2];
            Color[] colors = new Color[2]
            {
                Color.White,
                Color.White
            };
            string[] hoverTexturePath = new string[2]
            {
                "Images/UI/MultiplayerLobby/JoinHeader",
                "Images/UI/MultiplayerLobby/HostHeader"
            };
            var objArray = new GroupOptionButton<CatergorySelection>[2];
            for (int index = 0; index < objArray.Length; ++index)
            {
                var groupOptionButton =
                    new GroupOptionButton<CatergorySelection>((CatergorySelection) index, localizedTextArray[index],
                        descriptions[index], colors[index], hoverTexturePath[index], 1f, 1f, 16f)
                    {
                        IconScale = 11f / 16f,
                        IconOffset = new Vector2(8f, 7f),
                        Width = StyleDimension.FromPixels(184f),
                        Height = StyleDimension.FromPixels(38f),
                        Left = StyleDimension.FromPixelsAndPercent(index == 0 ? -188 : 4, 0.5f),
                        HAlign = 0f,
                        Top = {Pixels = accumualtedHeight}
                    };
                // Selection reacts on mouse down rather than on click.
                groupOptionButton.OnLeftMouseDown += new UIElement.MouseEvent(this.ClickCategoryOption);
                groupOptionButton.SetSnapPoint("category", index);
                container.Append(groupOptionButton);
                objArray[index] = groupOptionButton;
            }

            // Both buttons are told the current selection, so the right tab looks selected on the
            // first draw.
            this._categoryButtons = objArray;
            foreach (GroupOptionButton<CatergorySelection> categoryButton in this._categoryButtons)
                categoryButton.SetCurrentOption(this._selectedCategory);
            this._helpGlyphLeft = new UIText(PlayerInput.GenerateInputTag_ForCurrentGamemode(false, "HotbarMinus"))
            {
                TextOriginX = 1f,
                Left = StyleDimension.FromPixelsAndPercent(-182f, 0.5f),
                HAlign = 0f,
                Top = new StyleDimension(accumualtedHeight, 0f)
            };
            container.Append(this._helpGlyphLeft);
            this._helpGlyphRight = new UIText(PlayerInput.GenerateInputTag_ForCurrentGamemode(false, "HotbarMinus"))
            {
                TextOriginX = 0f,
                Left = StyleDimension.FromPixelsAndPercent(156f, 0.5f),
                HAlign = 0f,
                Top = new StyleDimension(accumualtedHeight, 0f)
            };
            container.Append(this._helpGlyphRight);
            // The glyph texts are refreshed on every update of the container, so they follow
            // whether a gamepad is in use.
            container.OnUpdate += new UIElement.ElementEvent(this.UpdateHelpGlyphs);
            var hr = new UIHorizontalSeparator(2, true)
            {
                Width = StyleDimension.FromPixelsAndPercent(-25f, 1f),
                Top = StyleDimension.FromPixels(accumualtedHeight + 6f + 38f),
                Left = new StyleDimension(-2.5f, 0f),
                VAlign = 0f,
                HAlign = 0.5f,
                Color = (Color.Lerp(Color.White, new Color(63, 65, 151, byte.MaxValue), 0.85f) *
                         0.9f)
            };
            container.Append(hr);
        }

        /// <summary>
        /// Records the chosen category and marks it on both buttons. The visible layout follows on
        /// the next PreUpdate through RefreshListDisplay. The listening element must be one of the
        /// category buttons because it is cast directly.
        /// </summary>
        private void ClickCategoryOption(
            UIMouseEvent evt,
            UIElement listeningElement)
        {
            GroupOptionButton<CatergorySelection> optionButton =
                (GroupOptionButton<CatergorySelection>) listeningElement;
            this._selectedCategory = optionButton.OptionValue;
            foreach (GroupOptionButton<CatergorySelection> categoryButton in this._categoryButtons)
                categoryButton.SetCurrentOption(optionButton.OptionValue);
        }

        /// <summary>
        /// Detaches every tab-specific element, then re-attaches the set for the selected tab:
        /// Connect, the server list and the empty message for Join, or New and the world list for
        /// Host. Because it runs every PreUpdate, a category change shows within one frame.
        /// </summary>
        private void RefreshListDisplay()
        {
            this._contentList.Remove();
            this._worldList.Remove();
            this._newbutton.Remove();
            this._connectButton.Remove();
            this._noServerJoinText.Remove();
            this._visualCategory = this._selectedCategory;
            if (this._selectedCategory == CatergorySelection.Join)
            {
                this._outerContainer.Append(this._connectButton);
                this._containerPanel.Append(this._contentList);
                this._containerPanel.Append(this._noServerJoinText);
            }
            else
            {
                this._outerContainer.Append(this._newbutton);
                this._containerPanel.Append(this._worldList);
            }
        }

        /// <summary>
        /// Builds the fixed layout. A container up to 650 pixels wide starts 220 pixels down.
        /// Inside it, a panel leaves 110 pixels at the bottom for buttons and holds the category
        /// tabs at y 20, the version button at top right, and both lists from y 72 with their
        /// scrollbars. A title sits above the panel, Back takes the left half and Connect or New
        /// sits on the right. RefreshListDisplay attaches the tab-dependent parts later.
        /// </summary>
        public override void OnInitialize()
        {
            UIElement outerContainer = new UIElement();
            outerContainer.Width.Set(0.0f, 0.8f);
            outerContainer.MaxWidth.Set(650f, 0.0f);
            outerContainer.Top.Set(220f, 0.0f);
            outerContainer.Height.Set(-220f, 1f);
            outerContainer.HAlign = 0.5f;
            this._outerContainer = outerContainer;
            UIPanel uiPanel1 = new UIPanel();
            uiPanel1.Width.Set(0.0f, 1f);
            uiPanel1.Height.Set(-110f, 1f);
            uiPanel1.BackgroundColor = new Color(33, 43, 79) * 0.8f;
            uiPanel1.SetPadding(0.0f);
            outerContainer.Append(uiPanel1);
            this._containerPanel = uiPanel1;
            this.AddCategoryOptions(uiPanel1, 20f);
            // The network version servers are joined with, right of the tabs: a click (or F5) picks the next one.
            this._versionButton = new UITextPanel<string>(IxbeLia.Networking.NetworkVersion.Name, 0.8f);
            this._versionButton.HAlign = 1f;
            this._versionButton.Left.Set(-12f, 0.0f);
            this._versionButton.Top.Set(20f, 0.0f);
            this._versionButton.BackgroundColor = new Color(63, 82, 151) * 0.7f;
            this._versionButton.OnMouseOver += new UIElement.MouseEvent(this.FadedMouseOver);
            this._versionButton.OnMouseOut += new UIElement.MouseEvent(this.FadedMouseOut);
            // A click cycles the network version. F5 in PreUpdate does the same, and PreUpdate
            // rewrites the button text every frame.
            this._versionButton.OnLeftClick += (evt, element) => IxbeLia.Networking.NetworkVersion.Cycle();
            uiPanel1.Append(this._versionButton);
            this._contentList = new UIList();
            this._contentList.Width.Set(0.0f, 1f);
            this._contentList.Height.Set(-74f, 1f);
            this._contentList.Top.Set(72f, 0.0f);
            this._contentList.ListPadding = 5f;
            // A no-op sort keeps entries in the order RefreshGames added them, which SortEntry has
            // already set.
            this._contentList.ManualSortMethod = (_ => { });
            uiPanel1.Append(this._contentList);
            this._noServerJoinText = new UIText(Language.GetText("Crossplay.NoGameToJoin"));
            this._noServerJoinText.VAlign = 1f;
            this._noServerJoinText.HAlign = 0.5f;
            this._noServerJoinText.TextOriginY = 1f;
            this._noServerJoinText.Left.Set(0.0f, 0.0f);
            this._noServerJoinText.Top.Set(-12f, 0.0f);
            this._noServerJoinText.IgnoresMouseInteraction = true;
            this._worldList = new UIList();
            this._worldList.Width.Set(-24f, 1f);
            this._worldList.Height.Set(-74f, 1f);
            this._worldList.Top.Set(72f, 0.0f);
            this._worldList.Left.Set(12f, 0.0f);
            this._worldList.ListPadding = 5f;
            this._scrollbar = new UIScrollbar(UIScrollbar.ColorTheme.Blue);
            this._scrollbar.SetView(100f, 1000f);
            this._scrollbar.Height.Set(-84f, 1f);
            this._scrollbar.HAlign = 1f;
            this._scrollbar.Left = new StyleDimension(-6f, 0.0f);
            this._scrollbar.Top.Set(76f, 0.0f);
            // Scrollbars are bound to their lists here, but PreUpdate attaches each one to the
            // panel only when its list can scroll.
            this._contentList.SetScrollbar(this._scrollbar);
            this._scrollbar2 = new UIScrollbar(UIScrollbar.ColorTheme.Blue);
            this._scrollbar2.SetView(100f, 1000f);
            this._scrollbar2.Height.Set(-84f, 1f);
            this._scrollbar2.HAlign = 1f;
            this._scrollbar2.Left = new StyleDimension(-6f, 0.0f);
            this._scrollbar2.Top.Set(76f, 0.0f);
            this._worldList.SetScrollbar(this._scrollbar2);
            UITextPanel<LocalizedText> uiTextPanel3 = new UITextPanel<LocalizedText>(Lang.menu[13], 0.8f, true);
            uiTextPanel3.HAlign = 0.5f;
            uiTextPanel3.Top.Set(-40f, 0.0f);
            uiTextPanel3.SetPadding(15f);
            uiTextPanel3.BackgroundColor = new Color(73, 94, 171);
            outerContainer.Append(uiTextPanel3);
            UITextPanel<LocalizedText> uiTextPanel4 = new UITextPanel<LocalizedText>(Language.GetText("UI.Back"), 0.7f, true);
            uiTextPanel4.Width.Set(-10f, 0.5f);
            uiTextPanel4.Height.Set(50f, 0.0f);
            uiTextPanel4.VAlign = 1f;
            uiTextPanel4.HAlign = 0.0f;
            uiTextPanel4.Top.Set(-45f, 0.0f);
            uiTextPanel4.OnMouseOver += new UIElement.MouseEvent(this.FadedMouseOver);
            uiTextPanel4.OnMouseOut += new UIElement.MouseEvent(this.FadedMouseOut);
            uiTextPanel4.OnLeftClick += new UIElement.MouseEvent(this.GoBackClick);
            outerContainer.Append(uiTextPanel4);
            this._backPanel = uiTextPanel4;
            this._connectButton = new UITextPanel<LocalizedText>(Language.GetText("UI.Connect"), 0.7f, true);
            // Connect and New copy Back's size and offsets, then align to the right half of the
            // container.
            this._connectButton.CopyStyle(uiTextPanel4);
            this._connectButton.HAlign = 1f;
            this._connectButton.OnMouseOver += new UIElement.MouseEvent(this.FadedMouseOver);
            this._connectButton.OnMouseOut += new UIElement.MouseEvent(this.FadedMouseOut);
            this._connectButton.OnLeftClick += new UIElement.MouseEvent(this.ConnectClick);
            outerContainer.Append(this._connectButton);
            this._newbutton = new UITextPanel<LocalizedText>(Language.GetText("UI.New"), 0.7f, true);
            this._newbutton.CopyStyle(uiTextPanel4);
            this._newbutton.HAlign = 1f;
            this._newbutton.OnMouseOver += new UIElement.MouseEvent(this.FadedMouseOver);
            this._newbutton.OnMouseOut += new UIElement.MouseEvent(this.FadedMouseOut);
            this._newbutton.OnLeftClick += new UIElement.MouseEvent(this.NewWorldClick);
            this.Append((UIElement) outerContainer);
        }

        /// <summary>
        /// Clears the address and password globals and presets port 7777 before opening the manual
        /// connect screen, so values left by an earlier row join do not prefill it.
        /// </summary>
        private void ConnectClick(UIMouseEvent evt, UIElement listeningElement)
        {
            SoundEngine.PlaySound(10);
            Main.getIP = string.Empty;
            Main.getPort = "7777";
            Netplay.ServerPassword = string.Empty;
            Main.OpenMPConnect();
        }

        private void NewWorldClick(UIMouseEvent evt, UIElement listeningElement)
        {
            SoundEngine.PlaySound(10);
            // The default new world name is a localized base name plus the next number. For
            // example, with 3 worlds listed, the suffix is 4.
            Main.newWorldName = Lang.gen[57].Value + " " + (object) (Main.WorldList.Count + 1);
            Main.menuMode = 888;
            Main.MenuUI.SetState((UIState) new UIWorldCreation());
        }

        public void HandleBackButtonUsage() => GoBackClick(null, null);

        /// <summary>
        /// Returns to character selection in multiplayer mode. Earlier pending callbacks are
        /// cleared, and Main.OpenMPLobbyUI_SetJoinPage is queued as the pending character-select
        /// action.
        /// </summary>
        private void GoBackClick(UIMouseEvent evt, UIElement listeningElement)
        {
            SoundEngine.PlaySound(11);
            Main.LoadPlayers();
            Main.menuMultiplayer = true;
            Main.ClearPendingPlayerSelectCallbacks();
            Main._pendingCharacterSelect = new System.Action(Main.OpenMPLobbyUI_SetJoinPage);
            Main.menuMode = 1;
        }

        /// <summary>
        /// Shared hover styling for text-panel buttons. evt.Target must be a UIPanel because it is
        /// cast directly.
        /// </summary>
        private void FadedMouseOver(UIMouseEvent evt, UIElement listeningElement)
        {
            SoundEngine.PlaySound(12);
            ((UIPanel) evt.Target).BackgroundColor =
                new Color(73, 94, 171);
            ((UIPanel) evt.Target).BorderColor = Colors.FancyUIFatButtonMouseOver;
        }

        private void FadedMouseOut(UIMouseEvent evt, UIElement listeningElement)
        {
            ((UIPanel) evt.Target).BackgroundColor =
                new Color(63, 82, 151) * 0.7f;
            ((UIPanel) evt.Target).BorderColor =
                Color.Black;
        }

        /// <summary>
        /// Per-frame driver. It re-lays out the tab, advances the spinner counter and cycles the
        /// network version on a fresh F5 press. It then rebuilds the Join list and attaches or
        /// detaches each scrollbar.
        /// </summary>
        public override void PreUpdate()
        {
            base.PreUpdate();
            this.RefreshListDisplay();
            UIMultiplayerLobby._frame++;
            // Compares with last frame's key state, so holding F5 cycles the version only once per
            // press.
            if (Main.keyState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.F5) && !Main.oldKeyState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.F5))
                IxbeLia.Networking.NetworkVersion.Cycle();
            this._versionButton.SetText(IxbeLia.Networking.NetworkVersion.Name);
            if (this._selectedCategory == CatergorySelection.Join)
                this.RefreshGames();


            if (this._scrollbar != null)
            {
                // The server scrollbar shows only on Join and only when the list overflows.
                // Attaching it narrows the list by 25 pixels to make room.
                bool showServerScrollbar = this._scrollbar.CanScroll &&
                            this._selectedCategory == CatergorySelection.Join;
                if (this._isScrollbarAttached && !showServerScrollbar)
                {
                    this._containerPanel.RemoveChild(this._scrollbar);
                    this._isScrollbarAttached = false;
                    this._contentList.Width.Set(0f, 1f);
                }
                else if (!this._isScrollbarAttached & showServerScrollbar)
                {
                    this._containerPanel.Append(this._scrollbar);
                    this._isScrollbarAttached = true;
                    this._contentList.Width.Set(-25f, 1f);
                }
            }

            if (this._scrollbar2 == null)
                return;
            // Same rule for the world list on Host: its width is -24 without the bar and -49 with
            // it, leaving 25 pixels for the bar.
            bool showWorldScrollbar = this._scrollbar2.CanScroll &&
                         this._selectedCategory == CatergorySelection.Host;
            if (this._isScrollbarAttached2 && !showWorldScrollbar)
            {
                this._containerPanel.RemoveChild(this._scrollbar2);
                this._isScrollbarAttached2 = false;
                this._worldList.Width.Set(-24f, 1f);
            }
            else
            {
                if (this._isScrollbarAttached2 || !showWorldScrollbar)
                    return;
                this._containerPanel.Append(this._scrollbar2);
                this._isScrollbarAttached2 = true;
                this._worldList.Width.Set(-49f, 1f);
            }
        }

        /// <summary>
        /// Draws the UI, then the version tooltip while that button is hovered. Gamepad links are
        /// then rebuilt from the positions just drawn.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
            if (this._versionButton.IsMouseHovering)
                Main.instance.MouseText(IxbeLia.Networking.NetworkVersion.Tooltip);
            this.SetupGamepadPoints(spriteBatch);
        }

        /// <summary>
        /// Starts ServerAutoFinder searching, reloads worlds and rebuilds the Host list on every
        /// activation. Gamepad UI users start on the Join tab's point.
        /// </summary>
        public override void OnActivate()
        {
            ServerAutoFinder.StartSearching();
            Main.LoadWorlds();
            this.UpdateWorldsList();
            if (PlayerInput.UsingGamepadUI)
                UILinkPointNavigator.ChangePoint(3000);
        }

        /// <summary>
        /// Orders worlds with those the active player can join first, then the newly generated one,
        /// favourites, worlds this player has a map for, and the most recently played. Name and
        /// file name break any remaining ties. Each row receives its position as an index.
        /// </summary>
        private void UpdateWorldsList()
        {
            this._worldList.Clear();
            IEnumerable<WorldFileData> worldFileDataEnumerable = Main.WorldList
                .OrderByDescending((Func<WorldFileData, bool>) (x => CanWorldBeJoinedByActivePlayer(x)))
                .ThenByDescending((Func<WorldFileData, bool>) (x => IsNewlyGenerated(x)))
                .ThenByDescending((Func<WorldFileData, bool>) (x => x.IsFavorite))
                .ThenByDescending((Func<WorldFileData, bool>) (x => HasWorldBeenPlayedByActivePlayer(x)))
                .ThenByDescending((Func<WorldFileData, DateTime>) (x => x.LastPlayed))
                .ThenBy((Func<WorldFileData, string>) (x => x.Name))
                .ThenBy((Func<WorldFileData, string>) (x => x.GetFileName()));
            int i = 0;
            foreach (WorldFileData file in worldFileDataEnumerable)
            {
                bool hasWorldBeenSeenByPlayer = HasWorldBeenPlayedByActivePlayer(file);
                bool isWorldNewlyGenerated = IsNewlyGenerated(file);
                this._worldList.Add((UIElement) new UIWorldListItem(file, i++,
                    CanWorldBeJoinedByActivePlayer(file), hasWorldBeenSeenByPlayer, isWorldNewlyGenerated));
            }
        }

        /// <summary>
        /// A world counts as newly generated when both its path and its cloud flag match
        /// UIWorldSelect.NewlyGeneratedWorld. OnDeactivate clears that marker.
        /// </summary>
        private static bool IsNewlyGenerated(WorldFileData file) =>
            UIWorldSelect.NewlyGeneratedWorld != null &&
            file.Path == UIWorldSelect.NewlyGeneratedWorld.Path &&
            file.IsCloudSave == UIWorldSelect.NewlyGeneratedWorld.IsCloudSave;

        /// <summary>
        /// Joinable when the player's difficulty and the world's game mode are either both 3 or
        /// both some other value.
        /// </summary>
        private static bool CanWorldBeJoinedByActivePlayer(WorldFileData file)
        {
            bool playerIsJourney = Main.ActivePlayerFileData.Player.difficulty == (byte) 3;
            bool worldIsJourney = file.GameMode == (byte) 3;
            return playerIsJourney == worldIsJourney;
        }

        /// <summary>
        /// True when WorldMap.TryGetMapPath succeeds for this player and world; the path itself is
        /// discarded.
        /// </summary>
        private static bool HasWorldBeenPlayedByActivePlayer(WorldFileData file)
        {
            string mapPath;
            return Terraria.Map.WorldMap.TryGetMapPath(Main.ActivePlayerFileData, file, out mapPath);
        }

        /// <summary>
        /// With a gamepad, the glyphs show the HotbarMinus and HotbarPlus tags either side of the
        /// tabs. Otherwise both are blank.
        /// </summary>
        private void UpdateHelpGlyphs(UIElement element)
        {
            string newText1 = "";
            string newText2 = "";
            if (PlayerInput.UsingGamepad)
            {
                newText1 = PlayerInput.GenerateInputTag_ForCurrentGamemode(false, "HotbarMinus");
                newText2 = PlayerInput.GenerateInputTag_ForCurrentGamemode(false, "HotbarPlus");
            }

            this._helpGlyphLeft.SetText(newText1);
            this._helpGlyphRight.SetText(newText2);
        }

        /// <summary>
        /// Positions the fixed link points, then builds a grid from the visible snap points. The
        /// row is the snap point's id and the column comes from its name: Play 0, Favorite 1, Cloud
        /// 2, Seed 3, Rename 4, Delete 5. Rows with a Play point become navigation rows numbered
        /// from 3004 in steps of 6. They link left and right within the row, up and down to
        /// neighbouring rows, to the tabs above and to Back and Connect or New below.
        /// </summary>
        private void SetupGamepadPoints(SpriteBatch spriteBatch)
        {
            UILinkPointNavigator.Shortcuts.BackButtonCommand = 7;
            int categoryPoint;
            if (this._selectedCategory == CatergorySelection.Join)
            {
                UILinkPointNavigator.SetPosition(3003,
                    this._connectButton.GetInnerDimensions().ToRectangle().Center.ToVector2());
                categoryPoint = 3000;
            }
            else
            {
                UILinkPointNavigator.SetPosition(3003,
                    this._newbutton.GetInnerDimensions().ToRectangle().Center.ToVector2());
                categoryPoint = 3001;
            }

            UILinkPointNavigator.SetPosition(3002,
                this._backPanel.GetDimensions().ToRectangle().Center.ToVector2());
            UILinkPointNavigator.SetPosition(3000,
                this._categoryButtons[0].GetDimensions().ToRectangle().Center.ToVector2());
            UILinkPointNavigator.SetPosition(3001,
                this._categoryButtons[1].GetDimensions().ToRectangle().Center.ToVector2());
            float inverseScale = 1f / Main.UIScale;
            Rectangle rectangle = this._containerPanel.GetClippingRectangle(spriteBatch);
            // The clipping rectangle is in screen pixels. Dividing by UIScale brings it into the
            // UI coordinates that snap point positions use, so points scrolled out of view are
            // dropped.
            Vector2 clipTopLeft = rectangle.TopLeft() * inverseScale;
            Vector2 clipBottomRight = rectangle.BottomRight() * inverseScale;
            List<SnapPoint> snapPoints = this._outerContainer.GetSnapPoints();
            for (int index = 0; index < snapPoints.Count; ++index)
            {
                if (!snapPoints[index].Position.Between(clipTopLeft, clipBottomRight))
                {
                    // Removal shifts later items down, so the index steps back to recheck the same
                    // position.
                    snapPoints.Remove(snapPoints[index]);
                    --index;
                }
            }

            int rowCount = this._visualCategory == CatergorySelection.Join
                ? this.serverList.Count
                : this._worldList.Count;
            // The row count follows the tab last laid out, not the one just pressed, so the grid
            // matches what is on screen.
            SnapPoint[,] snapArray = new SnapPoint[rowCount, 6];
            foreach (SnapPoint snapPoint in snapPoints.Where((a => a.Name == "Play")))
                snapArray[snapPoint.Id, 0] = snapPoint;
            foreach (SnapPoint snapPoint in snapPoints.Where((a => a.Name == "Favorite")))
                snapArray[snapPoint.Id, 1] = snapPoint;
            foreach (SnapPoint snapPoint in snapPoints.Where((a => a.Name == "Cloud")))
                snapArray[snapPoint.Id, 2] = snapPoint;
            foreach (SnapPoint snapPoint in snapPoints.Where((a => a.Name == "Seed")))
                snapArray[snapPoint.Id, 3] = snapPoint;
            foreach (SnapPoint snapPoint in snapPoints.Where((a => a.Name == "Rename")))
                snapArray[snapPoint.Id, 4] = snapPoint;
            foreach (SnapPoint snapPoint in snapPoints.Where((a => a.Name == "Delete")))
                snapArray[snapPoint.Id, 5] = snapPoint;
            // firstRow and endRow bracket the rows that have a Play point. With none, firstRow
            // stays int.MaxValue and endRow stays -1, so the row loop does nothing.
            int firstRow = int.MaxValue;
            int endRow = -1;
            for (int index = 0; index < rowCount; ++index)
            {
                if (snapArray[index, 0] != null)
                {
                    firstRow = Math.Min(firstRow, index);
                    endRow = Math.Max(endRow, index + 1);
                }
            }

            for (int listRow = firstRow; listRow < endRow; ++listRow)
            {
                int shownRow = listRow - firstRow;
                // Rows are renumbered from the first one shown. For example, with firstRow 2 and
                // listRow 4, shownRow is 2 and the points run from 3016 to 3021, with column 1 at
                // 3017.
                int rowPoint = shownRow * 6 + 3004;
                int rowAbove = shownRow - 1;
                int rowBelow = shownRow + 1;
                // On Join, a searching placeholder next to the row makes the up or down link jump
                // one row further.
                if (this._visualCategory == CatergorySelection.Join && rowAbove >= 0)
                {
                    if (this.serverList[rowAbove].TypeId == ServerInformation.EntryType.LANSearching ||
                        this.serverList[rowAbove].TypeId == ServerInformation.EntryType.FriendSearching)
                        --rowAbove;
                }

                if (this._visualCategory == CatergorySelection.Join && rowBelow < endRow)
                {
                    if (this.serverList[rowBelow].TypeId == ServerInformation.EntryType.LANSearching ||
                        this.serverList[rowBelow].TypeId == ServerInformation.EntryType.FriendSearching)
                        ++rowBelow;
                }

                // The top shown row links up to the selected tab, and the last links down to the
                // Connect or New button (3003).
                int upPoint = shownRow == 0 ? categoryPoint : rowAbove * 6 + 3004;
                int downPoint = rowBelow >= endRow ? 3003 : rowBelow * 6 + 3004;
                // leftPoint stays -3 until an earlier point in the row exists, and rightPoint
                // stays -4 when no later point exists.
                int leftPoint = -3;
                for (int slot = 0; slot < 6; ++slot)
                {
                    if (snapArray[listRow, slot] != null)
                    {
                        UILinkPointNavigator.SetPosition(rowPoint + slot, snapArray[listRow, slot].Position);
                        int rightPoint = -4;
                        for (int nextSlot = slot + 1; nextSlot < 6; ++nextSlot)
                        {
                            if (snapArray[listRow, nextSlot] != null)
                            {
                                rightPoint = rowPoint + nextSlot;
                                break;
                            }
                        }

                        // Up and down land on column 0 of the neighbouring row unless that row has
                        // a point in the same column, in which case they keep the column.
                        int upLink = upPoint;
                        int downLink = downPoint;
                        if (listRow > 0 && snapArray[listRow - 1, slot] != null)
                            upLink += slot;
                        if (listRow < endRow - 1 && snapArray[listRow + 1, slot] != null)
                            downLink += slot;
                        UILinkPointNavigator.Points[rowPoint + slot].SetLinks(leftPoint, rightPoint, upLink, downLink);
                        leftPoint = rowPoint + slot;
                    }
                }
            }

            // When focus is in the list range, it moves to the nearest existing point: the row is
            // clamped into the shown range, and the column steps left until a point exists. For
            // example, point 3017 with firstRow 2 means row 4, column 1. With no rows at all,
            // focus goes to 3003.
            if (UILinkPointNavigator.CurrentPoint >= 3004)
            {
                if (firstRow != int.MaxValue)
                {
                    int focusRow = (UILinkPointNavigator.CurrentPoint - 3004) / 6 + firstRow;
                    int focusColumn = (UILinkPointNavigator.CurrentPoint - 3004) % 6;
                    int row = focusRow;
                    int column = focusColumn;
                    if (row < firstRow)
                        row = firstRow;
                    else if (row >= endRow)
                        row = endRow - 1;
                    for (; column > 0 && snapArray[row, column] == null; --column)
                    {
                    }

                    bool unchanged = row == focusRow && focusColumn == column;
                    if (!unchanged)
                        UILinkPointNavigator.ChangePoint(3004 + (row - firstRow) * 6 + column);
                }
                else
                {
                    UILinkPointNavigator.ChangePoint(3003);
                }
            }

            // Back and Connect or New both link up to column 0 of the last shown row, or to the
            // selected tab when the list is empty.
            UILinkPointNavigator.Points[3002].SetLinks(-3, 3003,
                rowCount <= 0 ? categoryPoint : 3004 + (endRow - 1 - firstRow) * 6,
                -2);
            UILinkPointNavigator.Points[3003].SetLinks(3002, -4,
                rowCount <= 0 ? categoryPoint : 3004 + (endRow - 1 - firstRow) * 6,
                -2);
            // The tabs link to each other and down to the first list point, or straight to 3003
            // when there are no rows.
            UILinkPointNavigator.Points[3000].SetLinks(-3, 3001, -1, rowCount <= 0 ? 3003 : 3004);
            UILinkPointNavigator.Points[3001].SetLinks(3000, -4, -1, rowCount <= 0 ? 3003 : 3004);
        }

        /// <summary>
        /// Stops ServerAutoFinder and clears the newly generated marker, so that world no longer
        /// gets the newly generated ordering on a later visit.
        /// </summary>
        public override void OnDeactivate()
        {
            ServerAutoFinder.StopSearching();
            base.OnDeactivate();
            UIWorldSelect.NewlyGeneratedWorld = (WorldFileData) null;
        }
    }
}
