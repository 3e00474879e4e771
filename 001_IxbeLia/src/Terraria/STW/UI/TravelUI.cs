/*
 * Shows a travel window listing the destinations the local player can reach. TravelUI's static
 * Open and Close switch Main.InGameUI to and from the shared Main.travelMenu state and toggle
 * Main.travelWindow. Its Draw and MouseOver are per-frame hooks that draw the bars and cursor and
 * close the window if the player dies. UITravelMenu builds its layout once in OnInitialize and
 * rebuilds its rows from TravelPoints.GetDestinations on every OnActivate. Five category toggles
 * filter rows by region, while a master list keeps every row so hidden ones can return.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Terraria.UI;
using Terraria.UI.Chat;
using Terraria.GameContent.UI.Elements;
using Terraria.GameContent.UI.States;
using Terraria.Graphics;
using Terraria.Utilities;
using Terraria.STW;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Terraria.Map;
using Terraria.ID;

namespace Terraria.STW.UI
{
    public class TravelUI
    {
        public static void Open()
        {
            // Clears quest chat, inventory, chest editing and NPC chat text before the travel
            // state is set, so only this window is up.
            Main.player[Main.myPlayer].questChatOpen = false;
            Main.playerInventory = false;
            Main.editChest = false;
            Main.npcChatText = "";
            Main.travelWindow = true;
            Main.InGameUI.SetState(Main.travelMenu);
        }

        /// <summary>
        /// Opens the travel window, then calls GotoQuest on Main.questMenu, not on the travel menu.
        /// </summary>
        public static void OpenAndGoto(Quest quest)
        {
            Open();
            Main.questMenu.GotoQuest(quest);
        }

        public static void Close()
        {
            Main.travelWindow = false;
            Main.PlaySound(SoundID.MenuClose);
            // Reopens the inventory only in game. Draw turns it off again when it closes the
            // window for a dead player.
            if (!Main.gameMenu)
            {
                Main.playerInventory = true;
            }
            Main.InGameUI.SetState(null);
        }

        public static void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // A dead player who is not a ghost closes the window. playerInventory is reset after
            // Close because Close sets it to true.
            if (!Main.gameMenu && Main.player[Main.myPlayer].dead && !Main.player[Main.myPlayer].ghost)
			{
                Close();
                Main.playerInventory = false;
            }
            else if (!Main.gameMenu)
            {
                Main.mouseText = false;

                Main.instance.GUIBarsDraw();

                // If travelWindow was cleared elsewhere, the UI state is dropped here on the next
                // frame.
                if (!Main.travelWindow)
                    Main.InGameUI.SetState(null);

                Main.instance.DrawMouseOver();
                Vector2 drawVec = Main.DrawThickCursor(false);
                // Draws the cursor twice: first a shadow one pixel down and right, at 20% colour,
                // half alpha and 1.1 scale, then the normal cursor on top.
                spriteBatch.Draw(Main.cursorTextures[0], new Vector2((float)Main.mouseX, (float)Main.mouseY) + drawVec + Vector2.One, null, new Color((int)((float)Main.cursorColor.R * 0.2f), (int)((float)Main.cursorColor.G * 0.2f), (int)((float)Main.cursorColor.B * 0.2f), (int)((float)Main.cursorColor.A * 0.5f)), 0.0f, new Vector2(), Main.cursorScale * 1.1f, SpriteEffects.None, 0.0f);
                spriteBatch.Draw(Main.cursorTextures[0], new Vector2((float)Main.mouseX, (float)Main.mouseY) + drawVec, null, Main.cursorColor, 0.0f, new Vector2(), Main.cursorScale, SpriteEffects.None, 0.0f);
            }
        }

        public static void MouseOver()
        {
            if (Main.travelWindow)
            {
                // Sets mouseText only while the window is open and the pointer is over one of its
                // UI elements.
                if (Main.InGameUI.IsElementUnderMouse())
                    Main.mouseText = true;
            }
        }
    }

    public class UITravelMenu : UIState
    {
        /// <summary>
        /// Master list of every row built. _travelList shows only the rows that pass the category
        /// filter.
        /// </summary>
        private List<UITravelListItem> _questElements = new List<UITravelListItem>();
		/// <summary>
		/// Must match the five region labels in Draw and the icon columns in the category texture.
		/// Every GetRegion value indexes into _categoryButtons.
		/// </summary>
		private const int _numOfCategories = 5;
		private List<UIToggleImage> _categoryButtons = new List<UIToggleImage>();
        private UIList _travelList;
        private UIElement _outerContainer;

        public override void OnInitialize()
        {
			UIElement uIElement = new UIElement();
			// 80% of screen width, held between 600 and 800 px. The container starts 220 px down
			// with its height reduced by the same 220, so it ends at the screen bottom.
			uIElement.Width.Set(0f, 0.8f);
			uIElement.MaxWidth.Set(800f, 0f);
			uIElement.MinWidth.Set(600f, 0f);
			uIElement.Top.Set(220f, 0f);
			uIElement.Height.Set(-220f, 1f);
			uIElement.HAlign = 0.5f;
			_outerContainer = uIElement;
			base.Append(uIElement);

            UIPanel uIPanel = new UIPanel();
            uIPanel.Width.Set(0f, 1f);
            // Leaves 110 px below the panel for the Close button.
            uIPanel.Height.Set(-110f, 1f);
            uIPanel.BackgroundColor = new Color(33, 43, 79) * 0.8f;
            uIPanel.PaddingTop = 0f;
            uIElement.Append(uIPanel);

            _travelList = new UIList();
            _travelList.Width.Set(-25f, 1f);
            _travelList.Height.Set(-50f, 1f);
            // The list starts 50 px down, leaving room for the 32 px category bar placed at 10 px.
            _travelList.Top.Set(50f, 0f);
            _travelList.ListPadding = 5f;
            uIPanel.Append(_travelList);

            UITextPanel uITextPanel = new UITextPanel("Travel", 1f, true);
            uITextPanel.HAlign = 0.5f;
            uITextPanel.Top.Set(-33f, 0f);
            uITextPanel.SetPadding(13f);
            uITextPanel.BackgroundColor = new Color(73, 94, 171);
            uIElement.Append(uITextPanel);

            UITextPanel uITextPanel2 = new UITextPanel("Close", 0.7f, true);
            uITextPanel2.Width.Set(-10f, 0.5f);
            uITextPanel2.Height.Set(50f, 0f);
            uITextPanel2.VAlign = 1f;
            uITextPanel2.HAlign = 0.5f;
            uITextPanel2.Top.Set(-45f, 0f);
            uITextPanel2.OnMouseOver += new UIElement.MouseEvent(FadedMouseOver);
            uITextPanel2.OnMouseOut += new UIElement.MouseEvent(FadedMouseOut);
            uITextPanel2.OnClick += new UIElement.MouseEvent(GoBackClick);
            uIElement.Append(uITextPanel2);
            // Rows are built here and rebuilt in OnActivate, which clears both lists first.
            List<TravelPoint> travelPoints = TravelPoints.GetDestinations(Main.player[Main.myPlayer]);
            for (int k = 0; k < travelPoints.Count; k++)
            {
                UITravelListItem uIJourneyListItem = new UITravelListItem(travelPoints[k]);
                uIJourneyListItem.Id = travelPoints[k]._name;
                _travelList.Add(uIJourneyListItem);
                _questElements.Add(uIJourneyListItem);
            }

            UIScrollbar uIScrollbar = new UIScrollbar();
            uIScrollbar.SetView(100f, 1000f);
            uIScrollbar.Height.Set(-50f, 1f);
            uIScrollbar.Top.Set(50f, 0f);
            uIScrollbar.HAlign = 1f;
            uIPanel.Append(uIScrollbar);
            _travelList.SetScrollbar(uIScrollbar);
			
			UIElement uIElement3 = new UIElement();
			uIElement3.Width.Set(0f, 1f);
			uIElement3.Height.Set(32f, 0f);
			uIElement3.Top.Set(10f, 0f);
			Texture2D texture = TextureManager.Load("STW/Images/UI/Quest_Categories");
			for (int i = 0; i < _numOfCategories; i++)
			{
				// Each icon is a 32×32 cell in column 34·i, with its two states at rows 0 and 34.
				// Buttons sit 36 px apart starting at 8 px, so i = 2 sits at 80. Every toggle
				// starts on.
				UIToggleImage uIToggleImage = new UIToggleImage(texture, 32, 32, new Point(34 * i, 0), new Point(34 * i, 34));
				uIToggleImage.Left.Set((float)(i * 36 + 8), 0f);
				uIToggleImage.SetState(true);
				uIToggleImage.OnClick += new UIElement.MouseEvent(FilterList);
				_categoryButtons.Add(uIToggleImage);
				uIElement3.Append(uIToggleImage);
			}
			uIPanel.Append(uIElement3);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
            // Flags mouseInterface for the local player while the pointer is over the UI.
            if (Main.InGameUI != null && Main.InGameUI.IsElementUnderMouse())
            {
                Main.player[Main.myPlayer].mouseInterface = true;
            }
			
			for (int i = 0; i < _categoryButtons.Count; i++)
			{
				// Shows the region name for the first hovered toggle only. The label index is the
				// same category index that FilterList compares against GetRegion.
				if (_categoryButtons[i].IsMouseHovering)
				{
					string text;
					switch (i)
					{
					case -1:
						text = "None";
						break;
					case 0:
						text = "Tutorial Island";
						break;
					case 1:
						text = "Sivania";
						break;
					case 2:
						text = "The Great Forest";
						break;
					case 3:
						text = "Odin's Fjord";
						break;
					case 4:
						text = "Ferrousanguis Kingdom";
						break;
					default:
						text = "None";
						break;
					}
					float textWidth = Main.fontMouseText.MeasureString(text).X;
					Vector2 position = new Vector2((float)Main.mouseX, (float)Main.mouseY) + new Vector2(16f);
					// Keeps the tooltip on screen: y at most 30 px above the bottom, and x far
					// enough left for the whole measured text.
					if (position.Y > (float)(Main.screenHeight - 30))
					{
						position.Y = (float)(Main.screenHeight - 30);
					}
					if (position.X > (float)Main.screenWidth - textWidth)
					{
						position.X = (float)Main.screenWidth - textWidth;
					}
					Utils.DrawBorderStringFourWay(spriteBatch, Main.fontMouseText, text, position.X, position.Y, new Color((int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor), Color.Black, Vector2.Zero, 1f);
					break;
				}
			}
        }

        void GoBackClick(UIMouseEvent evt, UIElement listeningElement)
        {
            // Resets Main.menuMode to 0 before closing the window.
            Main.menuMode = 0;
            TravelUI.Close();
        }

        private void FadedMouseOver(UIMouseEvent evt, UIElement listeningElement)
        {
            // Highlights the hovered button. The cast requires the event target to be a UIPanel,
            // and FadedMouseOut restores the dimmer colour.
            Main.PlaySound(12, -1, -1, 1);
            Main.player[Main.myPlayer].mouseInterface = true;
            ((UIPanel)evt.Target).BackgroundColor = new Color(73, 94, 171);
        }

        private void FadedMouseOut(UIMouseEvent evt, UIElement listeningElement)
        {
            ((UIPanel)evt.Target).BackgroundColor = new Color(63, 82, 151) * 0.8f;
        }

        private void FilterList(UIMouseEvent evt, UIElement listeningElement)
        {
            // Rebuilds the visible rows from the master list on each toggle click, so rows return
            // when their region is switched back on. A region outside 0–4 would be out of range
            // for _categoryButtons.
            _travelList.Clear();
            foreach (UITravelListItem uIQuestListElement in _questElements)
            {
                if (_categoryButtons[uIQuestListElement.GetTravelPoint().GetRegion()].IsOn)
                {
                    _travelList.Add(uIQuestListElement);
                }
            }
            // Recalculate refreshes the layout after the rows change.
            Recalculate();
        }

        public override void OnActivate()
        {
            // Clears both lists so reopening the window does not duplicate rows. All destinations
            // are added whatever the toggles show, and filtering applies again only on the next
            // toggle click.
            _travelList.Clear();
            _questElements.Clear();
            List<TravelPoint> travelPoints = TravelPoints.GetDestinations(Main.player[Main.myPlayer]);
            for (int k = 0; k < travelPoints.Count; k++)
            {
                UITravelListItem uIJourneyListItem = new UITravelListItem(travelPoints[k]);
                uIJourneyListItem.Id = travelPoints[k]._name;
                _travelList.Add(uIJourneyListItem);
                _questElements.Add(uIJourneyListItem);
            }
            // In the main menu the window starts 120 px down instead of 220, with its height
            // adjusted so it still reaches the bottom.
            if (!Main.gameMenu)
            {
                _outerContainer.Top.Set(220f, 0f);
                _outerContainer.Height.Set(-220f, 1f);
            }
            else
            {
                _outerContainer.Top.Set(120f, 0f);
                _outerContainer.Height.Set(-120f, 1f);
            }
            // Re-sorts the rows after the rebuild.
            _travelList.UpdateOrder();
        }
    }
}
