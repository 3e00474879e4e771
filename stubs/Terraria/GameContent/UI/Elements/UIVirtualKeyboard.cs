// Stand-in for the game's UIVirtualKeyboard: a text-entry page. The headless game has no
// on-screen keys: a line typed into the chat while the page is open becomes its text and is
// submitted; Escape or the Cancel button cancels, the Submit button submits what is there.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Terraria.UI;

namespace Terraria.GameContent.UI.Elements
{
	public partial class UIVirtualKeyboard : UIState
	{
		private readonly Action<string> _submitAction;
		private readonly Action _cancelAction;
		private readonly bool _allowEmpty;
		private readonly int _maxInputLength;
		private readonly UIText _textBox;
		private string _text;
		private string _typed;
		public bool HideContents;

		public UIVirtualKeyboard(string labelText, string startingText, Action<string> submitAction, Action cancelAction, int inputMode = 0, bool allowEmpty = false, int maxInputLength = 20)
		{
			_submitAction = submitAction;
			_cancelAction = cancelAction;
			_allowEmpty = allowEmpty;
			_maxInputLength = maxInputLength;
			_text = startingText ?? "";
			UIElement box = new UIElement { Width = StyleDimension.FromPixels(500f), Height = StyleDimension.FromPixels(200f), HAlign = 0.5f, Top = StyleDimension.FromPixels(200f) };
			box.Append(new UIText(labelText ?? "") { HAlign = 0.5f });
			_textBox = new UIText("") { HAlign = 0.5f, Top = StyleDimension.FromPixels(50f) };
			box.Append(_textBox);
			UITextPanel<string> cancel = new UITextPanel<string>("Cancel", 0.7f, true) { VAlign = 1f, Width = StyleDimension.FromPixelsAndPercent(-10f, 0.5f), Height = StyleDimension.FromPixels(50f) };
			cancel.OnLeftClick += (evt, element) => Cancel();
			box.Append(cancel);
			UITextPanel<string> submit = new UITextPanel<string>("Submit", 0.7f, true) { VAlign = 1f, HAlign = 1f, Width = StyleDimension.FromPixelsAndPercent(-10f, 0.5f), Height = StyleDimension.FromPixels(50f) };
			submit.OnLeftClick += (evt, element) => Submit();
			box.Append(submit);
			Append(box);
		}

		public string Text
		{
			get => _text;
			set => _text = value.Length > _maxInputLength ? value.Substring(0, _maxInputLength) : value;
		}

		private void Submit()
		{
			if (_allowEmpty || Text.Trim().Length > 0)
				_submitAction?.Invoke(Text);
		}

		private void Cancel() => _cancelAction?.Invoke();

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			if (Main.drawingPlayerChat)
			{
				_typed = Main.chatText;
				return;
			}
			if (_typed != null)
			{
				Text = _typed;
				_typed = null;
				Submit();
				return;
			}
			if (Main.keyState.IsKeyDown(Keys.Escape) && !Main.oldKeyState.IsKeyDown(Keys.Escape))
				Cancel();
			_textBox.SetText(HideContents ? new string('*', Text.Length) : Text);
		}
	}
}
