using IxbeLia.Community;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.GameInput;

namespace IxbeLia.Movement
{
	/// <summary>
	/// The free camera: the view leaves your character and moves on its own with W, A, S and D
	/// (Shift faster, Ctrl slower). FreeCam2 keeps the view where it was left, keys do not move it.
	/// </summary>
	public static class FreeCamera
	{
		public static bool FreeCam;
		public static bool FreeCam2;

		/// <summary>Pixels an update.</summary>
		[Setting("FreeCameraSpeed", Min = 1, Max = 200)] public static int Speed = 16;

		/// <summary>The middle of the view while the camera is free.</summary>
		public static Vector2 Position;

		/// <summary>Each update in a world: moves the free camera and puts the view on it.</summary>
		public static void Update()
		{
			if (Main.gameMenu)
			{
				FreeCam = FreeCam2 = false;
				return;
			}
			if (!FreeCam && !FreeCam2)
				return;
			if (FreeCam && !Main.drawingPlayerChat && !PlayerInput.WritingText)
			{
				KeyboardState keys = Main.keyState;
				Vector2 move = Vector2.Zero;
				if (keys.IsKeyDown(Keys.A)) move.X -= 1f;
				if (keys.IsKeyDown(Keys.D)) move.X += 1f;
				if (keys.IsKeyDown(Keys.W)) move.Y -= 1f;
				if (keys.IsKeyDown(Keys.S)) move.Y += 1f;
				float speed = Speed * (keys.IsKeyDown(Keys.LeftShift) ? 3f : keys.IsKeyDown(Keys.LeftControl) ? 0.33f : 1f);
				Position += move * speed;
			}
			Position = Vector2.Clamp(Position, Vector2.Zero, new Vector2(Main.maxTilesX * 16f, Main.maxTilesY * 16f));
			Main.screenPosition = Position - new Vector2(Main.screenWidth, Main.screenHeight) / 2f;
		}

		/// <summary>Frees the camera where the view is now, or gives it back to your character.</summary>
		public static void Toggle()
		{
			FreeCam = !FreeCam;
			FreeCam2 = false;
			if (FreeCam)
			{
				Position = Main.screenPosition + new Vector2(Main.screenWidth, Main.screenHeight) / 2f;
				Spectate.SpectatePlayerTarget = -1;
				Spectate.ShowSpectatedInventory = false;
			}
			else if (!Main.gameMenu)
				Main.screenPosition = Main.LocalPlayer.Center - new Vector2(Main.screenWidth, Main.screenHeight) / 2f;
		}

		internal static void FreeCamCommand(CommandContext command)
		{
			if (Main.gameMenu)
			{
				ClientChat.Error("Enter a world first.");
				return;
			}
			Toggle();
			ClientChat.Info(FreeCam ? "Free camera on: W, A, S, D move the view (Shift faster, Ctrl slower)." : "Free camera off.");
		}
	}
}
