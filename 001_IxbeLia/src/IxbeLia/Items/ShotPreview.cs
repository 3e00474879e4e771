using System;
using System.Collections.Generic;
using IxbeLia.Core;
using IxbeLia.Hub;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.GameContent;
using Terraria.GameInput;

namespace IxbeLia.Items
{
	/// <summary>
	/// Fires a weapon at a fixed point to show how the shot flies, using the real projectiles and
	/// their real AI. Every shot of a burst is kept. The dust the shots make goes into an array of
	/// its own that is swapped in for the game's while they are fired, stepped and drawn.
	/// </summary>
	public static class ShotPreview
	{
		/// <summary>Set while the shot is being fired, so the projectiles it spawns are collected.</summary>
		public static bool Capturing;
		/// <summary>Set while the shots are being stepped.</summary>
		public static bool Simulating;
		/// <summary>Drawing them into the panel.</summary>
		public static bool Drawing;
		/// <summary>The projectile being stepped right now.</summary>
		public static Projectile Current;

		/// <summary>The spare slot of the projectile array the shots use while they run.</summary>
		const int PreviewProjectile = 1000;

		/// <summary>
		/// Indices the spawn patch reports while capturing or stepping; TakeMade empties it after
		/// every batch.
		/// </summary>
		static readonly List<int> _made = new List<int>();
		/// <summary>
		/// The shots themselves, kept out of the world's array; TakeMade caps the list at 300 and
		/// skips duplicates.
		/// </summary>
		static readonly List<Projectile> _flying = new List<Projectile>();

		// Where the player stood when the shot was fired.
		static Vector2 _center;
		static Vector2 _position;
		static int _ticks;
		/// <summary>
		/// The GameUpdateCount value of the last step, so Step runs at most once per update value.
		/// </summary>
		static uint _lastStep;

		/// <summary>Firing or stepping is under way.</summary>
		public static bool Busy
		{
			get { return Capturing || Simulating; }
		}

		static Dust[] _dust;
		/// <summary>A dust array of its own, swapped in for the game's while the shots run.</summary>
		static Dust[] PreviewDust
		{
			get
			{
				if (_dust == null)
				{
					// Same length as the game's array, so dust code that searches or indexes up to
					// Main.dust.Length stays in range.
					_dust = new Dust[Main.dust.Length];
					for (int k = 0; k < _dust.Length; k++) _dust[k] = new Dust {dustIndex = k};
				}
				return _dust;
			}
		}
		/// <summary>
		/// Dust updates change these counters as well as the array, so they are put back in the
		/// finally even when the action throws.
		/// </summary>
		static void WithDust(Action action)
		{
			Dust[] dust = Main.dust;
			float dCount = Dust.dCount;
			int lavaBubbles = Dust.lavaBubbles;
			int sandStorm = Dust.SandStormCount;
			int snow = Main.snowDust;
			Main.dust = PreviewDust;
			try { action(); }
			finally
			{
				Main.dust = dust;
				Dust.dCount = dCount;
				Dust.lavaBubbles = lavaBubbles;
				Dust.SandStormCount = sandStorm;
				Main.snowDust = snow;
			}
		}
		/// <summary>Shots being simulated.</summary>
		public static int Count { get { return _flying.Count; } }
		/// <summary>Any dust still in the air, so the panel keeps simulating just for it.</summary>
		public static bool HasDust
		{
			get
			{
				if (_dust == null) return false;
				foreach (Dust d in _dust)
					if (d.active) return true;
				return false;
			}
		}
		/// <summary>How many of them are still flying (the rest either hit something or ran out of time).</summary>
		public static int Alive
		{
			get
			{
				int n = 0;
				foreach (Projectile p in _flying) if (p.active) n++;
				return n;
			}
		}
		/// <summary>Simulated steps so far.</summary>
		public static int Ticks { get { return _ticks; } }

		/// <summary>Where the mouse points while firing, relative to the player's center.</summary>
		public static Vector2 Aim = new Vector2(360f, -40f);

		/// <summary>Called from the `Projectile.NewProjectile` patch while it is capturing.</summary>
		public static void Made(int index)
		{
			// Indices outside the world's projectile array are ignored.
			if (index >= 0 && index < Main.maxProjectiles) _made.Add(index);
		}

		/// <summary>
		/// Shots made while capturing or stepping move into the list, and their world slots are
		/// freed; inactive or null ones are only freed.
		/// </summary>
		static void TakeMade()
		{
			foreach (int whoAmI in _made)
			{
				Projectile made = Main.projectile[whoAmI];
				// Free the slot in the world's array; the shot lives on in the list.
				Main.projectile[whoAmI] = new Projectile();
				if (made != null && made.active && _flying.Count < 300
				    && !_flying.Contains(made)) _flying.Add(made);
			}
			_made.Clear();
		}

		/// <summary>
		/// Everything that posing and shooting can change on the player or the mouse, so Restore
		/// can undo it.
		/// </summary>
		struct PlayerState
		{
			public Vector2 Position;
			public Vector2 Velocity;
			public int Direction;
			public int ItemAnimation;
			public int ItemAnimationMax;
			public int ItemTime;
			public int ItemTimeMax;
			public int StatMana;
			public int HeldProj;
			public int MouseX;
			public int MouseY;
			public int InputX;
			public int InputY;
			public float ItemRotation;
			public bool Channel;
		}

		static PlayerState Save(Player p)
		{
			return new PlayerState
			{
				Position = p.position, Velocity = p.velocity, Direction = p.direction,
				ItemAnimation = p.itemAnimation, ItemAnimationMax = p.itemAnimationMax,
				ItemTime = p.itemTime, ItemTimeMax = p.itemTimeMax,
				StatMana = p.statMana, HeldProj = p.heldProj, ItemRotation = p.itemRotation,
				Channel = p.channel, MouseX = Main.mouseX, MouseY = Main.mouseY,
				InputX = PlayerInput.MouseX, InputY = PlayerInput.MouseY,
			};
		}

		static void Restore(Player p, PlayerState s)
		{
			p.position = s.Position; p.velocity = s.Velocity; p.direction = s.Direction;
			p.itemAnimation = s.ItemAnimation; p.itemAnimationMax = s.ItemAnimationMax;
			p.itemTime = s.ItemTime; p.itemTimeMax = s.ItemTimeMax;
			p.statMana = s.StatMana; p.heldProj = s.HeldProj; p.itemRotation = s.ItemRotation;
			p.channel = s.Channel;
			Main.mouseX = s.MouseX; Main.mouseY = s.MouseY;
			PlayerInput.MouseX = s.InputX; PlayerInput.MouseY = s.InputY;
		}

		/// <summary>
		/// Puts the player back where the shot was fired, standing still and facing right.
		/// </summary>
		static void Pose(Player p)
		{
			p.position = _position;
			p.velocity = Vector2.Zero;
			p.direction = 1;
			// The mouse points at a fixed spot ahead of the player.
			Vector2 aimed = _center + Aim - Main.screenPosition;
			Main.mouseX = PlayerInput.MouseX = (int) aimed.X;
			Main.mouseY = PlayerInput.MouseY = (int) aimed.Y;
		}

		/// <summary>Shoots once, with the real projectiles; nothing is added to anyone's world.</summary>
		public static bool Start(Item item)
		{
			// Runs before the checks, so a failed start still leaves no old shot behind.
			Clear();
			Player p = Main.LocalPlayer;
			if (item == null || item.IsAir || p == null || !p.active || p.dead || Main.gameMenu) return false;
			if (Busy) return false;
			PlayerState saved = Save(p);
			_position = p.position;
			_center = p.Center;
			_made.Clear();

			Capturing = true;
			try
			{
				Pose(p);
				// Every shot of a burst, not only the first one.
				Item copy = item.Clone();
				// Clamped to 1..200: 0 fires once, 500 fires 200 times.
				int times = Math.Max(1, Math.Min(200, (int) copy.timesToShoot));
				WithDust(() =>
				{
					for (int k = 0; k < times; k++) p.BellatroPreviewShoot(copy);
				});
			}
			catch (Exception ex)
			{
				ClientLog.LogException(ex);
			}
			finally
			{
				Capturing = false;
				// In the finally, so shots spawned before an exception are still kept.
				TakeMade();
				Restore(p, saved);
			}
			_ticks = 0;
			// The first Step waits for the next game update.
			_lastStep = Main.GameUpdateCount;
			return true;
		}

		/// <summary>Throws away the shot; the player is never touched.</summary>
		public static void Clear()
		{
			// The dust has its own array.
			if (_dust != null)
				foreach (Dust d in _dust) d.active = false;
			_flying.Clear();
			_made.Clear();
			_ticks = 0;
		}

		/// <summary>
		/// One game tick of the shots and their dust; at most once per game update, however often
		/// it is called.
		/// </summary>
		public static void Step()
		{
			// Busy keeps Step from running again while a step or firing is under way.
			if (_lastStep == Main.GameUpdateCount || _flying.Count == 0 || Main.gameMenu || Busy) return;
			_lastStep = Main.GameUpdateCount;
			Player p = Main.LocalPlayer;
			if (p == null || !p.active) return;

			PlayerState saved = Save(p);
			// Whatever occupies the spare slot is put back in the finally.
			Projectile slot = Main.projectile[PreviewProjectile];

			Simulating = true;
			try
			{
				Pose(p);
				WithDust(() =>
				{
					// The list grows while it is walked: new shots are taken after each update.
					foreach (Projectile proj in _flying.ToArray())
					{
						if (!proj.active) continue;
						Current = proj;
						// The AI finds itself through whoAmI and Main.projectile, so each shot
						// runs from the spare slot.
						Main.projectile[PreviewProjectile] = proj;
						proj.whoAmI = PreviewProjectile;
						try { proj.Update(PreviewProjectile); }
						// One bad AI is not the whole panel.
						catch { proj.active = false; }
						// Children join the list here; the ToArray snapshot means they first move
						// on the next tick.
						TakeMade();
					}
					Current = null;
					// Dust is stepped once, after every shot, inside the swapped array.
					Dust.UpdateDust();
				});
			}
			finally
			{
				Simulating = false;
				Current = null;
				Main.projectile[PreviewProjectile] = slot;
				Restore(p, saved);
			}
			// Counts only completed steps; the early returns leave it unchanged.
			_ticks++;
		}

		/// <summary>
		/// Draws the preview's dust with its own colour and scale, with no lighting, into the
		/// given batch.
		/// </summary>
		static void DrawDust(SpriteBatch batch)
		{
			Texture2D tex = TextureAssets.Dust.Value;
			Vector2 origin = new Vector2(4f, 4f);
			foreach (Dust d in PreviewDust)
			{
				if (!d.active) continue;
				Color main = d.GetAlpha(Color.White);
				float scale = d.GetVisualScale();
				batch.Draw(tex, d.position - Main.screenPosition, d.frame, main,
				           d.GetVisualRotation(), origin, scale, SpriteEffects.None, 0f);
				// The tinted second pass runs only for dust with a colour of its own and a nonzero
				// result.
				if (d.color.PackedValue != 0)
				{
					Color over = d.GetColor(main);
					if (over.PackedValue != 0)
						batch.Draw(tex, d.position - Main.screenPosition, d.frame, over,
						           d.GetVisualRotation(), origin, scale, SpriteEffects.None, 0f);
				}
			}
		}

		/// <summary>
		/// Draws the shots and their dust into the panel's stage: world positions are moved so the
		/// player's spot lands on <paramref name="player"/> at the given scale, then through the
		/// panel's transform, clipped to the stage (and to the current scissor when
		/// <paramref name="scissor"/> is set). The panel's batch is ended before and begun again after.
		/// </summary>
		public static void Draw(SpriteBatch sb, Rectangle stage, Vector2 player, float scale, Matrix panel, bool scissor)
		{
			if (_flying.Count == 0) return;
			// Maps a world point w to (w - _center) * scale + player before the panel transform;
			// with scale 0.5, a shot 100 px right of the firing spot lands 50 px right of player.
			Matrix moveThere = Matrix.CreateTranslation(new Vector3(Main.screenPosition - _center, 0f))
				* Matrix.CreateScale(scale)
				* Matrix.CreateTranslation(new Vector3(player, 0f)) * panel;

			GraphicsDevice device = sb.GraphicsDevice;
			Rectangle scissor0 = device.ScissorRectangle;
			Rectangle cut = Rectangle.Intersect(HubInput.ToScreen(stage), device.Viewport.Bounds);
			// A stage entirely off the window draws nothing.
			if (cut.Width <= 0 || cut.Height <= 0) return;
			// The result can be empty here, yet the batch is still ended and begun again.
			if (scissor) cut = Rectangle.Intersect(cut, scissor0);
			// The panel's batch has to end before drawing into `Main.spriteBatch`.
			sb.End();
			device.ScissorRectangle = cut;
			SpriteBatch batch = Main.spriteBatch;

			Projectile slot = Main.projectile[PreviewProjectile];
			Drawing = true;
			Main.BellatroTransform = moveThere;
			Dust[] dust = Main.dust;
			Main.dust = PreviewDust;
			try
			{
				batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, Main.DefaultSamplerState,
				            DepthStencilState.None, new RasterizerState {CullMode = CullMode.None, ScissorTestEnable = true},
				            null, moveThere);
				foreach (Projectile p in _flying)
				{
					if (!p.active) continue;
					Main.projectile[PreviewProjectile] = p;
					// Each shot's whoAmI is restored after it is drawn, even when drawing throws.
					int realId = p.whoAmI;
					p.whoAmI = PreviewProjectile;
					try
					{
						Main.instance.LoadProjectile(p.type);
						Main.instance.DrawProjDirect(p, null);
					}
					catch
					{
						// One bad projectile does not stop the rest.
					}
					p.whoAmI = realId;
				}
				DrawDust(batch);
				// An End that throws InvalidOperationException is ignored.
				try { batch.End(); }
				catch (InvalidOperationException) { }
			}
			catch (Exception ex)
			{
				ClientLog.LogException(ex);
				try { batch.End(); } catch { }
			}
			finally
			{
				Drawing = false;
				Main.BellatroTransform = null;
				Main.dust = dust;
				Main.projectile[PreviewProjectile] = slot;
				device.ScissorRectangle = scissor0;
				// The panel's own batch carries on.
				RasterizerState rasterizer = scissor
					? new RasterizerState {CullMode = CullMode.None, ScissorTestEnable = true}
					: RasterizerState.CullCounterClockwise;
				try
				{
					sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, Main.SamplerStateForCursor,
					         DepthStencilState.None, rasterizer, null, panel);
				}
				catch (InvalidOperationException)
				{
					// When the batch is already begun, it is ended and begun again with the
					// panel's settings.
					sb.End();
					sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, Main.SamplerStateForCursor,
					         DepthStencilState.None, rasterizer, null, panel);
				}
			}
		}
	}
}
