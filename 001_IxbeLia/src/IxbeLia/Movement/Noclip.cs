using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.GameInput;

namespace IxbeLia.Movement
{
	/// <summary>Noclip: you fly through blocks with W, A, S and D, <see cref="Speed"/> pixels an update (Shift twice as fast).</summary>
	public static class Noclip
	{
		public static bool Enabled;

		/// <summary>Slow 9, default 25 or fast 64 pixels an update.</summary>
		[Setting("NoclipSpeed")] public static int Speed = 25;

		/// <summary>Each update in a world, after the player has moved: the keys move you, nothing stops or pulls you.</summary>
		public static void Update()
		{
			Player me = Main.LocalPlayer;
			if (!Enabled || Main.gameMenu || me == null || me.dead)
				return;
			Vector2 move = Vector2.Zero;
			if (!Main.drawingPlayerChat && !PlayerInput.WritingText)
			{
				KeyboardState keys = Main.keyState;
				if (keys.IsKeyDown(Keys.A)) move.X -= 1f;
				if (keys.IsKeyDown(Keys.D)) move.X += 1f;
				if (keys.IsKeyDown(Keys.W)) move.Y -= 1f;
				if (keys.IsKeyDown(Keys.S)) move.Y += 1f;
				if (keys.IsKeyDown(Keys.LeftShift)) move *= 2f;
			}
			me.position += move * Speed;
			me.velocity = Vector2.Zero;
			if (move.X != 0f) me.direction = move.X < 0f ? -1 : 1;
			me.fallStart = (int)(me.position.Y / 16f);
		}

		internal static void NoclipCommand(CommandContext command)
		{
			string word = command.ArgumentCount > 0 ? command.Parts[1].ToLowerInvariant() : "";
			int speed = word == "slow" ? 9 : word == "default" || word == "normal" ? 25 : word == "fast" ? 64 : 0;
			if (speed > 0)
			{
				Speed = speed;
				Enabled = true;
				ClientSettings.Save();
			}
			else if (word.Length > 0)
			{
				ClientChat.Error("Usage: .noclip [slow | default | fast]");
				return;
			}
			else
				Enabled = !Enabled;
			ClientChat.Info(Enabled ? "Noclip on (speed " + Speed + "): W, A, S, D fly through anything." : "Noclip off.");
		}
	}
}
