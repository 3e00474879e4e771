/*
 * Draws the local player's song effects: the instrument shown in hand, plus particles, harp-note
 * projectiles or private floating notes spawned as notes play. Ensure subscribes OnNote to
 * SongPlayer.NotePlayed once. OnNote records the held instrument and limits how often effects
 * spawn, based on the Amount setting. Update ages the private notes and decays the swing, and
 * DrawWorld draws the held instrument and those notes in world space. Update calls Ensure itself,
 * and all state lives in static fields shared by these calls.
 */
using System;
using System.Collections.Generic;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.GameContent;
using Terraria.GameContent.Drawing;
using Terraria.ID;

namespace IxbeLia.Songs
{
    /// <summary>Purely visual: the held instrument, notes in the world and the musician's own effect on everyone nearby.</summary>
    public static class SongVisuals
    {
        private enum Kind { None, Particle, HarpNotes, LocalNotes }

        /// <summary>
        /// Everyone is true for the kinds spawned through game particle broadcast or projectile
        /// creation; LocalNotes only add to the private _particles list drawn on this client.
        /// </summary>
        private sealed class Effect
        {
            public string Name;
            public Kind Kind;
            public ParticleOrchestraType Particle;
            public bool Everyone { get { return Kind == Kind.Particle || Kind == Kind.HarpNotes; } }
        }

        /// <summary>
        /// The array order is the index stored by the SongNoteEffect setting: 0 is Off, 1 is the
        /// Stellar Tune effect, and the last, 12, is the local floating notes.
        /// </summary>
        private static readonly Effect[] Effects =
        {
            new Effect { Name = "Off", Kind = Kind.None },
            new Effect { Name = "Stellar Tune sparkles", Kind = Kind.Particle, Particle = ParticleOrchestraType.StellarTune },
            new Effect { Name = "Harp notes", Kind = Kind.HarpNotes },
            new Effect { Name = "Rainbow Rod stars", Kind = Kind.Particle, Particle = ParticleOrchestraType.RainbowRodHit },
            new Effect { Name = "Keybrand flash", Kind = Kind.Particle, Particle = ParticleOrchestraType.Keybrand },
            new Effect { Name = "Princess sparkles", Kind = Kind.Particle, Particle = ParticleOrchestraType.PrincessWeapon },
            new Effect { Name = "Silver sparkles", Kind = Kind.Particle, Particle = ParticleOrchestraType.SilverBulletSparkle },
            new Effect { Name = "Excalibur light", Kind = Kind.Particle, Particle = ParticleOrchestraType.Excalibur },
            new Effect { Name = "Terra Blade glow", Kind = Kind.Particle, Particle = ParticleOrchestraType.TerraBlade },
            new Effect { Name = "Stardust burst", Kind = Kind.Particle, Particle = ParticleOrchestraType.StardustPunch },
            new Effect { Name = "Harpy feathers", Kind = Kind.Particle, Particle = ParticleOrchestraType.HarpyCharm },
            new Effect { Name = "Leaf crystals", Kind = Kind.Particle, Particle = ParticleOrchestraType.ChlorophyteLeafCrystalPassive },
            new Effect { Name = "Floating notes (only you)", Kind = Kind.LocalNotes },
        };

        [Setting("SongNoteEffect")] public static int EffectIndex = 1;
        [Setting("SongNoteAmount", Min = 1, Max = 3)] public static int Amount = 2;
        [Setting("SongShowInstrument")] public static bool ShowInstrument = true;
        [Setting("SongNoteColors")] public static int NoteColors;

        public static readonly string[] ColorModes = { "Instrument colors", "Rainbow by pitch", "White" };
        /// <summary>
        /// Indexed by Amount, which the setting keeps between 1 and 3, so slot 0 is an empty label.
        /// </summary>
        public static readonly string[] Amounts = { "", "Few", "Some", "Many" };

        public static int EffectCount { get { return Effects.Length; } }
        /// <summary>
        /// Clamps the stored index, so -3 selects Off and 20 selects the last entry.
        /// </summary>
        private static Effect Current { get { return Effects[Math.Max(0, Math.Min(Effects.Length - 1, EffectIndex))]; } }
        public static string EffectName { get { return Current.Name; } }
        public static bool EffectForEveryone { get { return Current.Everyone; } }
        public static bool LocalNotes { get { return Current.Kind == Kind.LocalNotes; } }

        private static bool _hooked;
        /// <summary>
        /// Subscribes OnNote once; _hooked keeps repeated calls from adding the handler again.
        /// </summary>
        public static void Ensure()
        {
            if (_hooked) return;
            _hooked = true;
            SongPlayer.NotePlayed += OnNote;
        }

        /// <summary>
        /// Seconds between effect spawns: Few gives 0.30, Many gives 0.07, and Some or any other
        /// value gives 0.14.
        /// </summary>
        private static double Interval
        {
            get
            {
                switch (Amount)
                {
                    case 1: return 0.30;
                    case 3: return 0.07;
                    default: return 0.14;
                }
            }
        }

        private static double _nextEffect;
        private static SongInstrument _heldInstrument;
        private static double _heldUntil;
        private static float _swing;

        /// <summary>
        /// Runs for each played note. It always refreshes the held instrument for 0.9 s and
        /// restarts the swing, but spawns an effect only once the spawn interval has passed.
        /// </summary>
        private static void OnNote(SongTrack track, SongNote note, float velocity)
        {
            if (Main.gameMenu || Main.dedServ || Main.LocalPlayer == null || !Main.LocalPlayer.active || Main.LocalPlayer.dead) return;
            double now = Main.GlobalTimeWrappedHourly;
            _heldInstrument = track.Instrument;
            _heldUntil = now + 0.9;
            _swing = 1f;
            // Skips the spawn only while the next slot is at most 5 s ahead. A _nextEffect further
            // ahead than that, as when the hourly-wrapped clock starts again near zero, does not
            // block spawning.
            if (now < _nextEffect && now > _nextEffect - 5) return;
            _nextEffect = now + Interval;

            try
            {
                Player p = Main.LocalPlayer;
                // The spawn point lies up to 14 px left or right of the player's top and 4 to 14
                // px above it.
                Vector2 at = p.Top + new Vector2((float)(_random.NextDouble() * 2 - 1) * 14f, -4f - (float)_random.NextDouble() * 10f);
                switch (Current.Kind)
                {
                    case Kind.Particle:
                        ParticleOrchestrator.BroadcastOrRequestParticleSpawn(Current.Particle, new ParticleOrchestraSettings { PositionInWorld = at, MovementVector = new Vector2(0, -1.5f) });
                        break;

                    case Kind.HarpNotes:
                        // The angle is straight up, give or take 0.7 rad, so notes leave at speed
                        // 3.2 within a cone above the player.
                        float a = -MathHelper.PiOver2 + (float)(_random.NextDouble() - 0.5) * 1.4f;
                        Vector2 vel = new Vector2((float)Math.Cos(a), (float)Math.Sin(a)) * 3.2f;
                        // Picks one of three projectile types starting at 76, with no damage and
                        // owned by the local player.
                        Projectile.NewProjectile(p.GetProjectileSource_Misc(0), at, vel, 76 + _random.Next(3), 0, 0f, Main.myPlayer);
                        break;

                    case Kind.LocalNotes:
                        Spawn(track.Instrument, note.Key, velocity, at);
                        break;
                }
            }
            catch (Exception e) { ClientLog.LogOnce(e); }
        }

        /// <summary>
        /// Mode 1 maps to a hue: melodic instruments use (key + 12) / 25, so key 0 gives hue 0.48,
        /// while others mix the instrument's enum value and the key. Mode 2 is white, and any other
        /// value uses the instrument's own color.
        /// </summary>
        public static Color NoteColor(SongInstrument instrument, int key)
        {
            switch (NoteColors)
            {
                case 1: return Main.hslToRgb(((Instruments.Melodic(instrument) ? (key - -12) / 25f : (byte)instrument * 0.18f + key * 0.07f) % 1f), 0.85f, 0.65f);
                case 2: return Color.White;
                default: return Instruments.Color(instrument);
            }
        }

        private struct Particle
        {
            public Vector2 Position;
            public Vector2 Velocity;
            public float Life, MaxLife;
            public Color Color;
            public int Texture;
            public float Phase;
            public float Scale;
        }

        private static readonly List<Particle> _particles = new List<Particle>();
        private static readonly Random _random = new Random();

        private static void Spawn(SongInstrument instrument, int key, float velocity, Vector2 at)
        {
            // Caps the private list at 160 notes; further notes are dropped.
            if (_particles.Count >= 160) return;
            Player p = Main.LocalPlayer;
            float drift = (float)(_random.NextDouble() * 2 - 1);
            // Notes rise at 1.4 to 2.3 per tick, faster for higher keys on melodic instruments
            // (key 12 adds 0.72), with a slight random drift and a share of the player's
            // horizontal speed. Scale follows note velocity with a floor: velocity 1 gives 1.1 and
            // velocity 0 gives about 0.82.
            Particle particle = new Particle
            {
                Position = at,
                Velocity = new Vector2(drift * 0.6f + p.velocity.X * 0.3f,
                    -1.4f - (float)_random.NextDouble() * 0.9f - ((Instruments.Melodic(instrument) ? (key + 12) * 0.03f : 0))),
                MaxLife = 70 + _random.Next(30),
                Color = NoteColor(instrument, key),
                Texture = _random.Next(3),
                Phase = (float)(_random.NextDouble() * Math.PI * 2),
                Scale = 0.75f + 0.35f * Math.Max(0.2f, velocity),
            };
            // Life counts down from a start between 70 and 99 ticks.
            particle.Life = particle.MaxLife;
            _particles.Add(particle);
        }

        /// <summary>
        /// Ages each private note by one tick and removes it at zero. Surviving notes move with a
        /// sideways sine wobble while their velocity decays and gains a small upward pull.
        /// </summary>
        public static void Update()
        {
            Ensure();
            // The swing decays by 18% per call, so the instrument settles back after a note.
            _swing *= 0.82f;
            if (_particles.Count == 0) return;
            if (Main.gameMenu) { _particles.Clear(); return; }
            // Walks backward so RemoveAt doesn't skip an element; Particle is a struct, so the
            // changed copy must be written back.
            for (int i = _particles.Count - 1; i >= 0; i--)
            {
                Particle p = _particles[i];
                p.Life--;
                if (p.Life <= 0) { _particles.RemoveAt(i); continue; }
                p.Phase += 0.09f;
                p.Position += p.Velocity + new Vector2((float)Math.Sin(p.Phase) * 0.45f, 0);
                p.Velocity *= 0.985f;
                p.Velocity.Y -= 0.012f;
                _particles[i] = p;
            }
        }

        public static void DrawWorld(SpriteBatch sb)
        {
            if (Main.gameMenu) return;
            try
            {
                DrawHeld(sb);
                if (_particles.Count == 0) return;
                // Loads the three textures before TextureAssets is read.
                for (int i = 0; i < 3; i++) Main.instance.LoadProjectile(76 + i);

                foreach (Particle p in _particles)
                {
                    Texture2D tex = TextureAssets.Projectile[76 + p.Texture].Value;
                    float age = 1f - p.Life / p.MaxLife;
                    // Fades in over the first eighth of life and out over the last 25 ticks; for
                    // example, MaxLife 80 and Life 10 give age 0.875 and fade 0.4.
                    float fade = Math.Min(1f, age * 8f) * Math.Min(1f, p.Life / 25f);
                    float spin = (float)Math.Sin(p.Phase) * 0.18f;
                    Vector2 pos = p.Position - Main.screenPosition;
                    // A larger, faint copy behind the note forms a glow; the second draw is the
                    // note itself, tinted 25% toward white.
                    sb.Draw(tex, pos, null, p.Color * (fade * 0.35f), spin, tex.Size() / 2f, p.Scale * 1.35f, SpriteEffects.None, 0);
                    sb.Draw(tex, pos, null, Color.Lerp(p.Color, Color.White, 0.25f) * fade, spin, tex.Size() / 2f, p.Scale, SpriteEffects.None, 0);
                }
            }
            catch (Exception e) { ClientLog.LogOnce(e); }
        }

        /// <summary>
        /// Draws the last played instrument at the player's hand while a song is playing, not
        /// paused, and a note came within the last 0.9 s.
        /// </summary>
        private static void DrawHeld(SpriteBatch sb)
        {
            if (!ShowInstrument || !SongPlayer.Playing || SongPlayer.Paused || Main.GlobalTimeWrappedHourly > _heldUntil) return;
            Player p = Main.LocalPlayer;
            if (p == null || !p.active || p.dead || p.invis) return;

            int item = Instruments.Item(_heldInstrument);
            Main.instance.LoadItem(item);
            Texture2D tex = TextureAssets.Item[item].Value;
            // Fades out over the final 0.3 s; 0.15 s before _heldUntil gives 0.5.
            float fade = (float)Math.Min(1.0, (_heldUntil - Main.GlobalTimeWrappedHourly) / 0.3);
            int dir = p.direction;
            Vector2 pos = p.MountedCenter + new Vector2(dir * 9f, 2f + p.gfxOffY);
            // Tilts toward the facing side, up to 0.8 rad just after a note. The guitar is held
            // lower, tilted back and swings less.
            float rotation = dir * (0.35f + _swing * 0.45f);
            if (_heldInstrument == SongInstrument.Guitar) { rotation = dir * (-0.6f + _swing * 0.15f); pos += new Vector2(dir * -2f, 4f); }
            // The pivot sits near the lower end on the facing side, matching the horizontal flip
            // used for left-facing players.
            Vector2 origin = new Vector2(dir == 1 ? tex.Width * 0.25f : tex.Width * 0.75f, tex.Height * 0.80f);
            // Uses the light at the tile under pos, lifted 35% toward white and scaled by the
            // fade.
            Color light = Color.Lerp(Lighting.GetColor((int)(pos.X / 16), (int)(pos.Y / 16)), Color.White, 0.35f) * fade;
            sb.Draw(tex, pos - Main.screenPosition, null, light, rotation, origin, 0.9f, dir == 1 ? SpriteEffects.None : SpriteEffects.FlipHorizontally, 0);
        }
    }
}
