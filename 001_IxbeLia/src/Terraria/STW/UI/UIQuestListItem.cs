/*
 * Draws one quest as a row in a list. The row shows a status icon cut from a sprite sheet, a top
 * strip with the quest's region category icon and name, and a bottom strip holding the quest log
 * text, which stretches to the text's height. Every DrawSelf rereads the local player's quest
 * status, refreshes the icon frame, resizes the row to the measured text and then draws. Clicking
 * a started quest toggles `clicked`, which selects the log text passed to STWLang.getQuestLogText
 * and, when true, strips its newlines. CompareTo orders rows by quest name.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using Terraria.GameContent.UI.Elements;
using Terraria.Graphics;
using Terraria.UI;
using Terraria.UI.Chat;

namespace Terraria.STW.UI
{
	class UIQuestListItem : UIPanel
	{
		/// <summary>
		/// Column count of the category sheet, which is split into 5 columns and 2 rows; the column
		/// is the quest region.
		/// </summary>
		const int _numOfCategories = 5;

		const int _iconSize = 64;

		// gap between consequent icons. because all icons have 64 width, that seems in need to skip 66 pixels to shift to next
		const int _iconSizeWithSpace = 66;

		// amount of icons per row in icons texture
		const int _iconsPerRow = 8;

		// size of the row in icons texture. is needed to shift to next state of icons (locked -> started -> completed)
		const int _iconRowSize = 528;

		Quest _quest;
		/// <summary>
		/// Starts true and is flipped by LoadQuestList; DrawSelf passes it to getQuestLogText and
		/// strips newlines while it is true.
		/// </summary>
		public bool clicked = true;
		UIImageFramed _achievementIcon;
		UIImage _achievementIconBorders;

		// where in iconframe is the proper icon located
		int _iconIndex;

		Rectangle _iconFrame;

		// all states of our icon
		Rectangle _iconFrameUnlocked;
		Rectangle _iconFrameStarted;
		Rectangle _iconFrameLocked;

		Texture2D _innerPanelTopTexture;
		Texture2D _innerPanelBottomTexture_Top;
		Texture2D _innerPanelBottomTexture;
		Texture2D _innerPanelBottomTexture_Bottom;
		Texture2D _categoryTexture;

		/// <summary>
		/// Set on every DrawSelf to "quest not completed"; it picks silver and gray text instead of
		/// gold and silver.
		/// </summary>
		bool _locked;

		public UIQuestListItem(Quest quest)
		{
			BackgroundColor = new Color(26, 40, 89) * 0.8f;
			BorderColor = new Color(13, 20, 44) * 0.8f;
			_quest = quest;
			Height.Set(82f, 0f);
			Width.Set(0f, 1f);
			PaddingTop = 8f;
			PaddingLeft = 9f;
			int iconIndex = (int)quest.questID;
			_iconIndex = iconIndex;
			// Example: questID 10 sits at column 2, row 1, so the completed frame is at (132, 66).
			// The started frame is 528 px further right at (660, 66), and the locked frame at
			// (1188, 66).
			_iconFrameUnlocked = new Rectangle(iconIndex % _iconsPerRow * _iconSizeWithSpace, iconIndex / _iconsPerRow * _iconSizeWithSpace, _iconSize, _iconSize);
			_iconFrameStarted = _iconFrameUnlocked;
			_iconFrameStarted.X += _iconRowSize;
			_iconFrameLocked = _iconFrameStarted;
			_iconFrameLocked.X += _iconRowSize;
			_iconFrame = _iconFrameLocked;
			// Runs before _achievementIcon exists, so its null check skips SetFrame, and the frame
			// it picks is passed to the UIImageFramed constructor.
			UpdateIconFrame();
			_achievementIcon = new UIImageFramed(TextureManager.Load("STW/Images/UI/Quests"), _iconFrame);
			Append(_achievementIcon);
			_achievementIconBorders = new UIImage(TextureManager.Load("Images/UI/Achievement_Borders"));
			_achievementIconBorders.Left.Set(-4f, 0f);
			_achievementIconBorders.Top.Set(-4f, 0f);
			Append(_achievementIconBorders);
			_innerPanelTopTexture = TextureManager.Load("Images/UI/Achievement_InnerPanelTop");
			_innerPanelBottomTexture_Top = TextureManager.Load("STW/Images/UI/Quest_InnerPanelBottom_Top");
			_innerPanelBottomTexture = TextureManager.Load("STW/Images/UI/Quest_InnerPanelBottom");
			_innerPanelBottomTexture_Bottom = TextureManager.Load("STW/Images/UI/Quest_InnerPanelBottom_Bottom");
			_categoryTexture = TextureManager.Load("STW/Images/UI/Quest_Categories");
			OnClick += new UIElement.MouseEvent(LoadQuestList);
		}

		private void LoadQuestList(UIMouseEvent evt, UIElement listeningElement)
		{
			// Ignores clicks that target child elements such as the icon or its border.
			if (listeningElement != evt.Target) { return; }
			// A status of 0 blocks toggling, so the row cannot unfold before the quest is started.
			if (Main.player[Main.myPlayer].questStatusMap[_quest.questID] == 0) { return; } //cant unfold not started quests
			clicked = !clicked;
		}

		protected override void DrawSelf(SpriteBatch spriteBatch)
		{
			short tmp;
			// A quest missing from the map leaves tmp at 0, the not-started status.
			Main.player[Main.myPlayer].questStatusMap.TryGetValue(_quest.questID, out tmp);
			String innerText = STWLang.getQuestLogText(_quest.questID, tmp, clicked);
			if (clicked) { innerText = innerText.Replace("\n", ""); }
			base.DrawSelf(spriteBatch);
			_locked = !_quest.isCompleted(Main.player[Main.myPlayer]);
			UpdateIconFrame();
			CalculatedStyle innerDimensions = GetInnerDimensions();
			CalculatedStyle achievementIconBorderDimensions = _achievementIconBorders.GetDimensions();
			float concatSizes_x = achievementIconBorderDimensions.X + achievementIconBorderDimensions.Width;
			Vector2 left1 = new Vector2(concatSizes_x + 7f, innerDimensions.Y);
			// The text is measured with the same width as the top strip, at scale 0.92, so the
			// height below matches what wraps.
			float topWidth = innerDimensions.Width - achievementIconBorderDimensions.Width + 1f; //width of initial quest+category panel
			Vector2 baseScale = new Vector2(0.85f);
			Vector2 baseScaleOfBaseScale = new Vector2(0.92f);
			Vector2 stringSize = ChatManager.GetStringSize(Main.fontItemStack, innerText , baseScaleOfBaseScale, topWidth);
			stringSize.Y = (int)Math.Ceiling(stringSize.Y);
			// Above 39 px of text the row grows by stringSize.Y - 19 over the border image's
			// height; for example, 58 px of text adds 39. Otherwise the row stays at the fixed 82
			// px.
			if (stringSize.Y > 39f) //text taller than two lines makes the panel grow
			{
				MaxHeight.Set(achievementIconBorderDimensions.Height + (stringSize.Y - 19f), 0f); //standard height size of quest panel is 82f
				Height.Set(achievementIconBorderDimensions.Height + (stringSize.Y - 19f), 0f);
			}
			else
			{
				MaxHeight.Set(82f, 0f);
				Height.Set(82f, 0f);
			}
			Color color = _locked ? Color.Silver : Color.Gold;
			// Hovering moves the title halfway to white and the log text fully to white.
			color = Color.Lerp(color, Color.White, (IsMouseHovering ? 0.5f : 0f));
			Color color2 = _locked ? Color.DarkGray : Color.Silver;
			color2 = Color.Lerp(color2, Color.White, (IsMouseHovering ? 1f : 0f));
			Color color3 = IsMouseHovering ? Color.White : Color.Gray;
			Vector2 left2 = left1 - Vector2.UnitY * 2f;
			DrawPanelTop(spriteBatch, left2, topWidth, color3);
			int categoryBoxID = _quest.getRegion(); //region of the quest selects its category frame
			left2.Y += 2f;
			left2.X += 4f;
			// Picks column categoryBoxID of the sheet's first row and draws it at half size next
			// to the name.
			spriteBatch.Draw(_categoryTexture, left2, new Rectangle?(_categoryTexture.Frame(_numOfCategories, 2, categoryBoxID, 0)), IsMouseHovering ? Color.White : Color.Silver , 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0f);
			left2.X += 4f;
			left2.X += 17f;
			ChatManager.DrawColorCodedStringWithShadow(spriteBatch, Main.fontItemStack, _quest.name, left2, color, 0f, Vector2.Zero, baseScale, topWidth, 2f);


			//STARTING OF 2ND PANEL

			Vector2 left3 = left1 + Vector2.UnitY * 27f;
			// The bottom strip starts 27 px below the top one, and the text height is passed on so
			// its middle stretches to fit.
			DrawPanelBottom(spriteBatch, left3, topWidth, color3, stringSize.Y);
			left3.X += 8f;
			left3.Y += 4f;
			ChatManager.DrawColorCodedStringWithShadow(spriteBatch, Main.fontItemStack, innerText, left3, color2, 0f, Vector2.Zero, baseScaleOfBaseScale, topWidth - 10f, 2f);
		}

		/// <summary>
		/// Precedence is completed, then started, then locked, so a completed quest always shows
		/// the first frame.
		/// </summary>
		private void UpdateIconFrame()
		{
			if (_quest.isCompleted(Main.player[Main.myPlayer]))
			{
				_iconFrame = _iconFrameUnlocked;
			}
			else if (_quest.isStarted(Main.player[Main.myPlayer]))
			{
				_iconFrame = _iconFrameStarted;
			}
			else
			{
				_iconFrame = _iconFrameLocked;
			}
			if (_achievementIcon != null)
			{
				_achievementIcon.SetFrame(_iconFrame);
			}
		}

		/// <summary>
		/// Three slices: a 2-px left cap, a 2-px middle stretched by (width - 4) / 2 to fill width
		/// - 4, and a 2-px right cap. Width 200 gives a scale of 98, or 196 px of middle.
		/// </summary>
		private void DrawPanelTop(SpriteBatch spriteBatch, Vector2 position, float width, Color color)
		{
			spriteBatch.Draw(_innerPanelTopTexture, position, new Rectangle?(new Rectangle(0, 0, 2, _innerPanelTopTexture.Height)), color);
			spriteBatch.Draw(_innerPanelTopTexture, new Vector2(position.X + 2f, position.Y), new Rectangle?(new Rectangle(2, 0, 2, _innerPanelTopTexture.Height)), color, 0f, Vector2.Zero, new Vector2((width - 4f) / 2f, 1f), SpriteEffects.None, 0f);
			spriteBatch.Draw(_innerPanelTopTexture, new Vector2(position.X + width - 2f, position.Y), new Rectangle?(new Rectangle(4, 0, 2, _innerPanelTopTexture.Height)), color);
		}

		/// <summary>
		/// Top, middle and bottom strips use 6-px caps with a 7-px middle stretched by (width - 12)
		/// / 7. The middle is also stretched vertically by k, and the bottom strip is placed
		/// stringHeight below the middle's start. Example: 54 px of text gives k = 2.
		/// </summary>
		private void DrawPanelBottom(SpriteBatch spriteBatch, Vector2 position, float width, Color color, float stringHeight)
		{
			// stringHeight corresponds to exact height of string. we have to stretch bottom panel till it fits exact height of the first panel
			float k = stringHeight / 27f; //bottom panel is 27px high. int vertical pixels distance between panels is gonna be in ratio between original bottom panel and stretched bottom panel
			//upper part of panel goes first
			spriteBatch.Draw(_innerPanelBottomTexture_Top, position, new Rectangle?(new Rectangle(0, 0, 6, _innerPanelBottomTexture_Top.Height)), color);
			spriteBatch.Draw(_innerPanelBottomTexture_Top, new Vector2(position.X + 6f, position.Y), new Rectangle?(new Rectangle(6, 0, 7, _innerPanelBottomTexture_Top.Height)), color, 0f, Vector2.Zero, new Vector2((width - 12f) / 7f, 1f), SpriteEffects.None, 0f); //stretching central part of panel
			spriteBatch.Draw(_innerPanelBottomTexture_Top, new Vector2(position.X + width - 6f, position.Y), new Rectangle?(new Rectangle(13, 0, 6, _innerPanelBottomTexture_Top.Height)), color);
			//center
			position.Y += 6f; //6px is the height of panel's top part. 6 more pixes added to original position for pretty rescaling
			spriteBatch.Draw(_innerPanelBottomTexture, position, new Rectangle?(new Rectangle(0, 0, 6, (int)((float)_innerPanelBottomTexture.Height * 1f))), color, 0f, Vector2.Zero, new Vector2(1f, k), SpriteEffects.None, 0f);
			spriteBatch.Draw(_innerPanelBottomTexture, new Vector2(position.X + 6f, position.Y), new Rectangle?(new Rectangle(6, 0, 7, (int)((float)_innerPanelBottomTexture.Height * 1f))), color, 0f, Vector2.Zero, new Vector2((width - 12f) / 7f, k), SpriteEffects.None, 0f);
			spriteBatch.Draw(_innerPanelBottomTexture, new Vector2(position.X + width - 6f, position.Y), new Rectangle?(new Rectangle(13, 0, 6, (int)((float)_innerPanelBottomTexture.Height * 1f))), color, 0f, Vector2.Zero, new Vector2(1f, k), SpriteEffects.None, 0f);
			
			//position shifting is made based on orginal bottom panel's size
			position.Y += stringHeight;
			spriteBatch.Draw(_innerPanelBottomTexture_Bottom, position, new Rectangle?(new Rectangle(0, 0, 6, _innerPanelBottomTexture_Bottom.Height)), color);
			spriteBatch.Draw(_innerPanelBottomTexture_Bottom, new Vector2(position.X + 6f, position.Y), new Rectangle?(new Rectangle(6, 0, 7, _innerPanelBottomTexture_Bottom.Height)), color, 0f, Vector2.Zero, new Vector2((width - 12f) / 7f, 1f), SpriteEffects.None, 0f);
			spriteBatch.Draw(_innerPanelBottomTexture_Bottom, new Vector2(position.X + width - 6f, position.Y), new Rectangle?(new Rectangle(13, 0, 6, _innerPanelBottomTexture_Bottom.Height)), color);
		}

		public override void MouseOver(UIMouseEvent evt)
		{
			base.MouseOver(evt);
			// Hover uses brighter, fully opaque colors; MouseOut restores the constructor's colors
			// at 0.8 opacity.
			BackgroundColor = new Color(46, 60, 119);
			BorderColor = new Color(20, 30, 56);
		}

		public override void MouseOut(UIMouseEvent evt)
		{
			base.MouseOut(evt);
			BackgroundColor = new Color(26, 40, 89) * 0.8f;
			BorderColor = new Color(13, 20, 44) * 0.8f;
		}

		public Quest GetQuest()
		{
			return _quest;
		}

		/// <summary>
		/// A non-UIQuestListItem compares as equal (0); otherwise the order follows
		/// string.CompareTo on the quest names, which is culture-sensitive.
		/// </summary>
		public override int CompareTo(object obj)
		{
			UIQuestListItem uIQuestListItem = obj as UIQuestListItem;
			if (uIQuestListItem == null)
			{
				return 0;
			}
			return _quest.name.CompareTo(uIQuestListItem._quest.name);
		}
	}
}
