/*
 * Renders one travel destination as a clickable panel row and sends the player there when it is
 * clicked. The constructor works out the icon sheet frames, adds the icon and border images and
 * loads the panel textures. Every frame, DrawSelf rereads the lock flag from the TravelPoint and
 * refreshes the icon frame. It then resizes the row to fit the wrapped description and draws the
 * title bar, region badge and description box. A click on an unlocked row closes the travel menu,
 * then either teleports within the current map or stores the destination and starts a
 * save-and-transfer to another map.
 */
using System;
using Terraria.GameContent.UI.Elements;
using Terraria.Graphics;
using System.Collections.Generic;
using Terraria.UI;
using Terraria.UI.Chat;
using Terraria.GameContent.UI;
using Newtonsoft.Json;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Terraria.STW.UI
{
    /// <summary>
    /// List item representing a travel destination in the travel menu.
    /// </summary>
    class UITravelListItem : UIPanel
    {
        /// <summary>
        /// Number of columns in the category sheet, one for each region index 0 to 4 returned by
        /// GetRegion.
        /// </summary>
        const int _numOfCategories = 5;

        /// <summary>
        /// When true, newlines are removed from the description text before it is measured and
        /// drawn.
        /// </summary>
        public bool clicked = true;

		/// <summary>
		/// Icon sheet layout: 64-pixel icons on a 66-pixel grid, 8 per row, so one block of icons
		/// is 8 × 66 = 528 pixels wide.
		/// </summary>
		const int _iconSize = 64;  // * 2
		const int _iconSizeWithSpace = 66;
		const int _iconsPerRow = 8;
		const int _iconRowSize = 528;

        STWMap _map;

        TravelPoint _destination;

		private UIImageFramed _achievementIcon;

		private UIImage _achievementIconBorders;
		private int _iconIndex;
		private Rectangle _iconFrame;
		private Rectangle _iconFrameUnlocked;
		private Rectangle _iconFrameStarted;
		private Rectangle _iconFrameLocked;

		private Texture2D _innerPanelTopTexture;
		private Texture2D _innerPanelBottomTexture_Top;
		private Texture2D _innerPanelBottomTexture;
		private Texture2D _innerPanelBottomTexture_Bottom;
		private Texture2D _categoryTexture;

        bool _locked;
        /// <summary>
        /// Creates an item that displays a travel destination
        /// </summary>
        /// <param name="destination">The destination to display</param>
        public UITravelListItem(TravelPoint destination)
        {
			BackgroundColor = new Color(26, 40, 89) * 0.8f;
			BorderColor = new Color(13, 20, 44) * 0.8f;

            _destination = destination;
            _locked = destination._locked;

			Height.Set(82f, 0f);
			Width.Set(0f, 1f);
			PaddingTop = 8f;
			PaddingLeft = 9f;

            int icon = destination._icon;

			_iconIndex = icon;

			// The column is icon % 8 and the row is icon / 8 on the 66-pixel grid. For example,
			// icon 3 gives (198, 0, 64, 64) and icon 9 gives (66, 66, 64, 64).
			_iconFrameUnlocked = new Rectangle((icon % 8) * _iconSizeWithSpace, (icon / 8) * _iconSizeWithSpace, _iconSize, _iconSize); 
			_iconFrameStarted = _iconFrameUnlocked;
			// The started and locked variants sit in the next two 528-pixel blocks to the right,
			// so locked icon 3 is at X = 198 + 1056 = 1254.
			_iconFrameStarted.X += _iconRowSize;
			_iconFrameLocked = _iconFrameStarted;
			_iconFrameLocked.X += _iconRowSize;
            _iconFrame = _iconFrameLocked; //updated later
            // _achievementIcon is still null at this point, so this call only sets _iconFrame to
            // the locked or unlocked frame before the image is created with it.
            UpdateIconFrame();

            _achievementIcon = new UIImageFramed(TextureManager.Load("STW/Images/UI/TravelPoints"), _iconFrame);
			Append(_achievementIcon);

			_achievementIconBorders = new UIImage(TextureManager.Load("Images/UI/Achievement_Borders"));
			// Shifts the border up and left by 4 pixels so it surrounds the icon.
			_achievementIconBorders.Left.Set(-4f, 0f);
			_achievementIconBorders.Top.Set(-4f, 0f);
			Append(_achievementIconBorders);


			_innerPanelTopTexture = TextureManager.Load("Images/UI/Achievement_InnerPanelTop");
			_innerPanelBottomTexture_Top = TextureManager.Load("STW/Images/UI/Quest_InnerPanelBottom_Top");
			_innerPanelBottomTexture = TextureManager.Load("STW/Images/UI/Quest_InnerPanelBottom");
			_innerPanelBottomTexture_Bottom = TextureManager.Load("STW/Images/UI/Quest_InnerPanelBottom_Bottom");

            _categoryTexture = TextureManager.Load("STW/Images/UI/Quest_Categories");

			OnClick += TravelToDestination;
		}

		private void TravelToDestination(UIMouseEvent evt, UIElement listeningElement)
		{
			// Ignores clicks that reach this handler from a child element, such as the icon, and
			// ignores clicks on locked rows.
			if (listeningElement != evt.Target || _locked)
				return;

			TravelUI.Close();

            //if maps the same
            if (_destination._map == Main.currentMap)
            {
                Main.player[Main.myPlayer].TeleportToLocation(_destination._destination, true);
                return;
            }

            // The destination is stored on the player and the target map in Main.transferWorld
            // before SaveAndTransfer is called.
            Main.player[Main.myPlayer].transfer = _destination;

            // Instance maps are not recorded, so previousMapId keeps the last non-instance map the
            // player was on.
            if (!Main.currentMap.isInstance)
                Main.previousMapId = Main.currentMap.MAP_ID;

            Main.transferWorld = _destination._map;

			STWPlayer.SaveAndTransfer();
		}
		/// <summary>
		/// Draws the region icon, destination name, area and name text, and this element's background panel.
		/// </summary>
		/// <param name="spriteBatch"></param>
		protected override void DrawSelf(SpriteBatch spriteBatch)
		{
            string name = _locked ? "Locked" : _destination._name;
            string text = WorldID.getWorldName(_destination._map.MAP_ID) + " - " + name;
            
            if (clicked)
            text = text.Replace("\n", "");

            base.DrawSelf(spriteBatch);

            // The lock flag is reread every frame, so a quest change made after construction
            // updates the icon and the colors.
            _locked = _destination._locked;

            UpdateIconFrame();

            CalculatedStyle dimensions = GetInnerDimensions();
			CalculatedStyle achievementIconBorderDimensions = _achievementIconBorders.GetDimensions();
			// Text and panels start 7 pixels to the right of the icon border's right edge.
			float widestTitleWidth = achievementIconBorderDimensions.X + achievementIconBorderDimensions.Width;
			Vector2 topLeftPosition = new Vector2(widestTitleWidth + 7f, dimensions.Y);
			bool goldNotCompleted = false;
			float maxWidth = dimensions.Width - achievementIconBorderDimensions.Width + 1f;
			Vector2 highRarityScaleModifier = new Vector2(0.85f);
			Vector2 lowRarityScaleModifier = new Vector2(0.92f);
            
			// Measures the description wrapped to maxWidth at the 0.92 scale. The rounded-up
			// height drives both the row height and the stretch of the bottom panel.
			Vector2 realStringSize = ChatManager.GetStringSize(Main.fontItemStack, text, lowRarityScaleModifier, maxWidth);
            realStringSize.Y = (int)Math.Ceiling(realStringSize.Y);

			// A description taller than 39 pixels grows the row to border height + text height -
			// 19. A shorter one keeps the default 82-pixel height.
			if (realStringSize.Y > 39)
			{
				MaxHeight.Set(achievementIconBorderDimensions.Height + realStringSize.Y - 19, 0f);
				Height.Set(achievementIconBorderDimensions.Height + realStringSize.Y - 19, 0f);
			}
			else
			{
				MaxHeight.Set(82, 0f);
				Height.Set(82, 0f);
			}

			Color titleColor = _locked ? Color.Red : Color.Gold;
            // Hovering blends the title halfway to white, while the description below turns fully
            // white.
            titleColor = Color.Lerp(titleColor, Color.White, IsMouseHovering ? 0.5f : 0);

			Color descriptionColorCompleted = _locked ? Color.DarkGray : Color.Silver;
            descriptionColorCompleted = Color.Lerp(descriptionColorCompleted, Color.White, IsMouseHovering ? 1 : 0);
			Color panelColor = IsMouseHovering ? Color.White : Color.Gray;

			Vector2 posCopy = topLeftPosition - Vector2.UnitY * 2;
			DrawPanelTop(spriteBatch, posCopy, maxWidth, panelColor);

			int iconCategory = _destination.GetRegion();
			
			posCopy.Y += 2;
			posCopy.X += 4;
			// The category sheet is a 5 × 2 grid. The region index picks the column in the first
			// row, and the badge is drawn at half scale.
			spriteBatch.Draw(_categoryTexture, posCopy, _categoryTexture.Frame(_numOfCategories, 2, iconCategory, 0), IsMouseHovering ? Color.White : Color.Silver, 0, Vector2.Zero, new Vector2(0.5f), SpriteEffects.None, 0);
			posCopy.X += 4;

			// The title is drawn 17 pixels to the right of the badge at the 0.85 scale.
			posCopy.X += 17;
			ChatManager.DrawColorCodedStringWithShadow(spriteBatch, Main.fontItemStack,
				name, posCopy, titleColor, 0, Vector2.Zero, highRarityScaleModifier, maxWidth, 2);

			posCopy.X -= 17;

			// The bottom box starts 27 pixels below the top of the inner area, wherever the title
			// bar ended.
			posCopy = topLeftPosition + Vector2.UnitY * 27;

               DrawPanelBottom(spriteBatch, posCopy, maxWidth, panelColor, realStringSize.Y);

                posCopy.X += 8;
                posCopy.Y += 4;
			// The description is inset 8 pixels and wraps 10 pixels narrower than the panel so it
			// stays inside the box.
			ChatManager.DrawColorCodedStringWithShadow(spriteBatch, Main.fontItemStack,
				text, posCopy, descriptionColorCompleted, 0, Vector2.Zero, lowRarityScaleModifier, maxWidth -10, 2);
		}

		private void UpdateIconFrame()
		{
            // Chooses the locked or unlocked frame from the TravelPoint's current flag. The null
            // check covers the call from the constructor, made before the icon image exists.
            _iconFrame = _destination._locked? _iconFrameLocked : _iconFrameUnlocked;
			if (_achievementIcon != null)
				_achievementIcon.SetFrame(_iconFrame);
		}

		private void DrawPanelTop(SpriteBatch spriteBatch, Vector2 position, float width, Color color)
		{
			// Three-slice draw: a 2-pixel left cap, a 2-pixel middle column stretched by (width -
			// 4) / 2, and a 2-pixel right cap. For a width of 300 the middle scale is 148.
			spriteBatch.Draw(_innerPanelTopTexture, position, new Rectangle(0, 0, 2, _innerPanelTopTexture.Height), color);
			spriteBatch.Draw(_innerPanelTopTexture, new Vector2(position.X + 2, position.Y), new Rectangle(2, 0, 2, _innerPanelTopTexture.Height), color, 0, Vector2.Zero, new Vector2((width - 4f) / 2f, 1), SpriteEffects.None, 0);
			spriteBatch.Draw(_innerPanelTopTexture, new Vector2(position.X + width - 2, position.Y), new Rectangle(4, 0, 2, _innerPanelTopTexture.Height), color);
		}

		private void DrawPanelBottom(SpriteBatch spriteBatch, Vector2 position, float width, Color color, float stringHeight)
		{
            // Vertical scale for the middle band, so the box grows with the text; a text height of
            // 54 stretches it by 2.
            float stretchX = stringHeight / 27f;

            // Each strip uses 6-pixel side caps and a 7-pixel middle stretched by (width - 12) /
            // 7, for example 288 / 7 ≈ 41.1 when the width is 300.
            spriteBatch.Draw(_innerPanelBottomTexture_Top, position, new Rectangle(0, 0, 6, _innerPanelBottomTexture_Top.Height), color);
            spriteBatch.Draw(_innerPanelBottomTexture_Top, new Vector2(position.X + 6, position.Y), new Rectangle(6, 0, 7, _innerPanelBottomTexture_Top.Height), color, 0, Vector2.Zero, new Vector2((width - 12) / (int)7, 1), SpriteEffects.None, 0);
            spriteBatch.Draw(_innerPanelBottomTexture_Top, new Vector2(position.X + width - 6, position.Y), new Rectangle(13, 0, 6, _innerPanelBottomTexture_Top.Height), color);
            // The middle band begins 6 pixels lower, and the bottom strip begins stringHeight
            // pixels below that.
            position.Y += 6;

            spriteBatch.Draw(_innerPanelBottomTexture, position, new Rectangle(0, 0, 6, (int)(_innerPanelBottomTexture.Height * 1)), color, 0, Vector2.Zero, new Vector2(1, stretchX), SpriteEffects.None, 0);
            spriteBatch.Draw(_innerPanelBottomTexture, new Vector2(position.X + 6, position.Y), new Rectangle(6, 0, 7, (int)(_innerPanelBottomTexture.Height * 1)), color, 0, Vector2.Zero, new Vector2((width - 12) / (int)7, stretchX), SpriteEffects.None, 0);
            spriteBatch.Draw(_innerPanelBottomTexture, new Vector2(position.X + width - 6, position.Y), new Rectangle(13, 0, 6, (int)(_innerPanelBottomTexture.Height * 1)), color, 0, Vector2.Zero, new Vector2(1, stretchX), SpriteEffects.None, 0);
            position.Y += stringHeight;

            spriteBatch.Draw(_innerPanelBottomTexture_Bottom, position, new Rectangle(0, 0, 6, _innerPanelBottomTexture_Bottom.Height), color);
            spriteBatch.Draw(_innerPanelBottomTexture_Bottom, new Vector2(position.X + 6, position.Y), new Rectangle(6, 0, 7, _innerPanelBottomTexture_Bottom.Height), color, 0, Vector2.Zero, new Vector2((width - 12) / (int)7, 1), SpriteEffects.None, 0);
            spriteBatch.Draw(_innerPanelBottomTexture_Bottom, new Vector2(position.X + width - 6, position.Y), new Rectangle(13, 0, 6, _innerPanelBottomTexture_Bottom.Height), color);
		}

        /// <summary>
        /// Highlight border
        /// </summary>
        /// <param name="evt"></param>
        public override void MouseOver(UIMouseEvent evt)
        {
            base.MouseOver(evt);
            // Brighter, opaque colors are used while hovered; MouseOut restores the translucent
            // values set in the constructor.
            BackgroundColor = new Color(46, 60, 119);
            BorderColor = new Color(20, 30, 56);
        }

        /// <summary>
        /// Removes highlight border
        /// </summary>
        /// <param name="evt"></param>
        public override void MouseOut(UIMouseEvent evt)
        {
            base.MouseOut(evt);
            BackgroundColor = new Color(26, 40, 89) * 0.8f;
            BorderColor = new Color(13, 20, 44) * 0.8f;
        }


        public TravelPoint GetTravelPoint()
        {
            return _destination;
        }

        /// <summary>
        /// Used as a comparator to sort the destinations by name.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override int CompareTo(object obj)
        {
            // Objects that are not rows compare as equal. Rows are ordered by destination name
            // using the culture-sensitive string.CompareTo.
            UITravelListItem other = obj as UITravelListItem; //Cast the other object to our type
            if (other == null) //If the other object isn't of this type
                return 0; //Return default
            return _destination._name.CompareTo(other._destination._name);
        }
    }
}
