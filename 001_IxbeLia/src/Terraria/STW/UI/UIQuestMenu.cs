/*
 * Builds the quest menu screen: a centred panel holding a scrollable list with one entry per
 * quest, a row of five region toggle buttons, a title and a Close button. Every entry is also kept
 * in _questElements, so FilterList can empty the visible list and re-add only the entries whose
 * region button is on. Draw adds a region-name tooltip for the hovered button. OnActivate moves
 * the panel for title-menu or in-game use, and GotoQuest scrolls the list to a given quest.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.GameContent.UI.Elements;
using Terraria.Graphics;
using Terraria.UI;

namespace Terraria.STW.UI
{
	public class UIQuestMenu : UIState
	{
		private const int _numOfCategories = 5;

		/// <summary>
		/// Holds every quest entry in load order; the filter rebuilds the visible list from this,
		/// so entries cleared from _questList are kept.
		/// </summary>
		private List<UIQuestListItem> _questElements = new List<UIQuestListItem>();

		private UIList _questList;

		private UIElement _outerContainer;

		/// <summary>
		/// A button's index in this list is the region number from Quest.getRegion and the case
		/// number in the tooltip switch.
		/// </summary>
		private List<UIToggleImage> _categoryButtons = new List<UIToggleImage>();

		public override void OnInitialize()
		{
			UIElement uIElement = new UIElement();
			// The container is 80% of the parent's width, clamped to 600..800 px and centred, and
			// runs from 220 px down to the bottom.
			uIElement.Width.Set(0f, 0.8f);
			uIElement.MaxWidth.Set(800f, 0f);
			uIElement.MinWidth.Set(600f, 0f);
			uIElement.Top.Set(220f, 0f);
			uIElement.Height.Set(-220f, 1f);
			uIElement.HAlign = 0.5f;
			this._outerContainer = uIElement;
			base.Append(uIElement);
			UIPanel uIPanel = new UIPanel();
			uIPanel.Width.Set(0f, 1f);
			// Leaves 110 px below the panel for the Close button.
			uIPanel.Height.Set(-110f, 1f);
			uIPanel.BackgroundColor = new Color(33, 43, 79) * 0.8f;
			uIPanel.PaddingTop = 0f;
			uIElement.Append(uIPanel);
			this._questList = new UIList();
			// The list is 25 px narrower to make room for the right-aligned scrollbar, and sits 50
			// px down, below the category strip.
			this._questList.Width.Set(-25f, 1f);
			this._questList.Height.Set(-50f, 1f);
			this._questList.Top.Set(50f, 0f);
			this._questList.ListPadding = 5f;
			uIPanel.Append(this._questList);
			UITextPanel uITextPanel = new UITextPanel("Quests", 1f, true);
			uITextPanel.HAlign = 0.5f;
			// The negative top lifts the title above the container's top edge.
			uITextPanel.Top.Set(-33f, 0f);
			uITextPanel.SetPadding(13f);
			uITextPanel.BackgroundColor = new Color(73, 94, 171);
			uIElement.Append(uITextPanel);
			UITextPanel uITextPanel2 = new UITextPanel("Close", 0.7f, true);
			uITextPanel2.Width.Set(-10f, 0.5f);
			uITextPanel2.Height.Set(50f, 0f);
			uITextPanel2.VAlign = 1f;
			uITextPanel2.HAlign = 0.5f;
			// Anchored to the container's bottom at half its width less 10 px.
			uITextPanel2.Top.Set(-45f, 0f);
			uITextPanel2.OnMouseOver += new UIElement.MouseEvent(this.FadedMouseOver);
			uITextPanel2.OnMouseOut += new UIElement.MouseEvent(this.FadedMouseOut);
			uITextPanel2.OnClick += new UIElement.MouseEvent(this.GoBackClick);
			uIElement.Append(uITextPanel2);
			List<Quest> list = Quest.questList(true);
			for (int i = 0; i < list.Count; i++)
			{
				UIQuestListItem element = new UIQuestListItem(list[i])
				{
					Id = list[i].name
				};
				this._questList.Add(element);
				// Each entry goes into both the UIList and _questElements; see FilterList.
				this._questElements.Add(element);
			}
			UIScrollbar uIScrollbar = new UIScrollbar();
			uIScrollbar.SetView(100f, 1000f);
			uIScrollbar.Height.Set(-50f, 1f);
			uIScrollbar.Top.Set(50f, 0f);
			uIScrollbar.HAlign = 1f;
			uIPanel.Append(uIScrollbar);
			this._questList.SetScrollbar(uIScrollbar);
			UIElement uIElement2 = new UIElement();
			uIElement2.Width.Set(0f, 1f);
			uIElement2.Height.Set(32f, 0f);
			uIElement2.Top.Set(10f, 0f);
			Texture2D texture = TextureManager.Load("STW/Images/UI/Quest_Categories");
			for (int j = 0; j < 5; j++)
			{
				// Each button takes a 32x32 frame from the sheet at a 34 px stride, with its two
				// states at y 0 and y 34, and buttons are placed 36 px apart starting at 8 px; for
				// j = 2 that gives frame x 68 and Left 80.
				UIToggleImage uIToggleImage = new UIToggleImage(texture, 32, 32, new Point(34 * j, 0), new Point(34 * j, 34))
				{
					Left = 
					{
						Pixels = (float)(j * 36 + 8)
					}
				};
				// All buttons start on, so the list first shows every quest.
				uIToggleImage.SetState(true);
				uIToggleImage.OnClick += new UIElement.MouseEvent(this.FilterList);
				this._categoryButtons.Add(uIToggleImage);
				uIElement2.Append(uIToggleImage);
			}
			uIPanel.Append(uIElement2);
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			base.Draw(spriteBatch);
			// While the cursor is over any element of this state, the player's mouse is marked as
			// being on the interface.
			if (Main.InGameUI != null && Main.InGameUI.IsElementUnderMouse())
			{
				Main.player[Main.myPlayer].mouseInterface = true;
			}
			for (int i = 0; i < this._categoryButtons.Count; i++)
			{
				// Only the first hovered button gets a tooltip, because the loop breaks after
				// drawing it.
				if (this._categoryButtons[i].IsMouseHovering)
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
					// The tooltip sits 16 px right of and below the cursor and is clamped to the
					// screen. On 1920x1080 with the mouse at (1900, 1070) it would start at (1916,
					// 1086), so Y becomes 1050 and X becomes 1920 minus the text width.
					Vector2 Position = new Vector2((float)Main.mouseX, (float)Main.mouseY) + new Vector2(16f);
					if (Position.Y > (float)(Main.screenHeight - 30))
					{
						Position.Y = (float)(Main.screenHeight - 30);
					}
					if (Position.X > (float)Main.screenWidth - textWidth)
					{
						Position.X = (float)Main.screenWidth - textWidth;
					}
					Utils.DrawBorderStringFourWay(spriteBatch, Main.fontMouseText, text, Position.X, Position.Y, new Color((int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor, (int)Main.mouseTextColor), Color.Black, Vector2.Zero, 1f);
					break;
				}
			}
		}

		public void GotoQuest(Quest quest)
		{
			// Scrolls to the first entry whose quest compares equal to the argument with ==.
			this._questList.Goto((UIElement element) => element is UIQuestListItem && (element as UIQuestListItem).GetQuest() == quest);
		}

		private void GoBackClick(UIMouseEvent evt, UIElement listeningElement)
		{
			Main.menuMode = 0;
			QuestUI.Close();
		}

		private void FadedMouseOver(UIMouseEvent evt, UIElement listeningElement)
		{
			// Hovering plays sound 12 and lights the panel; FadedMouseOut sets it back to a dimmer
			// colour at 80%.
			Main.PlaySound(12, -1, -1, 1);
			Main.player[Main.myPlayer].mouseInterface = true;
			(evt.Target as UIPanel).BackgroundColor = new Color(73, 94, 171);
		}

		private void FadedMouseOut(UIMouseEvent evt, UIElement listeningElement)
		{
			(evt.Target as UIPanel).BackgroundColor = new Color(63, 82, 151) * 0.8f;
		}

		private void FilterList(UIMouseEvent evt, UIElement listeningElement)
		{
			// Empties the visible list, then re-adds in original order each entry whose region
			// button is on; getRegion() indexes _categoryButtons directly, so it must return 0..4.
			this._questList.Clear();
			foreach (UIQuestListItem current in this._questElements)
			{
				if (this._categoryButtons[current.GetQuest().getRegion()].IsOn)
				{
					this._questList.Add(current);
				}
			}
			// Lays the state out again so the list and scrollbar match the new item count.
			this.Recalculate();
		}

		public override void OnActivate()
		{
			// On the title menu the panel starts 220 px down, in game 120 px; the matching height
			// offset keeps its bottom at the parent's bottom.
			if (Main.gameMenu)
			{
				this._outerContainer.Top.Set(220f, 0f);
				this._outerContainer.Height.Set(-220f, 1f);
			}
			else
			{
				this._outerContainer.Top.Set(120f, 0f);
				this._outerContainer.Height.Set(-120f, 1f);
			}
			// Re-sorts the list entries each time the menu is activated.
			this._questList.UpdateOrder();
		}
	}
}
