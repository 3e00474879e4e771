/*
 * Replaces the local player's movement with fairy-style flight while the mode is on. The chat
 * command turns its argument into stop, enemy-chase or a named player, then calls Start or Stop.
 * Update runs each client frame to drop a target that left and to renew buff 384. BeforeCollision
 * and AfterCollision must surround the game's collision step: the first picks a target box, steers
 * the class's own velocity and stuck counters and writes them to the player, and the second
 * records which axes the collision changed. All state is static, so only the local player is
 * driven.
 */
using IxbeLia.Community;
using IxbeLia.Core;
using IxbeLia.Gameplay;
using IxbeLia.Languages;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.Audio;
using Terraria.ID;

namespace IxbeLia.Movement
{
    /// <summary>
    /// Moves you like a fairy: you fly at a real player or, in attack mode, at the closest
    /// enemy; with none around you drift toward the cursor. Keeps the buff 384 active while on.
    /// </summary>
    public static class PixieMode
    {
        public static bool Active;
        /// <summary>
        /// Index into Main.player of the chosen player, or -1 to pick the nearest other player
        /// again on every tick.
        /// </summary>
        private static int _target = -1;
        private static bool _npcs; // .pixie attack — chase the NPC, not a player
        /// <summary>Pixie's own AI array: stuck spot (x, y) and stuck counter.</summary>
        private static readonly float[] ai = new float[4];
        /// <summary>
        /// Steering signs, each -1 or 1, that the acceleration step pushes velocity toward.
        /// </summary>
        private static int direction = 1;
        private static int directionY = 1;
        /// <summary>
        /// Kept between ticks so the collision result feeds the next step; oldVelocity is the value
        /// last handed to the player.
        /// </summary>
        private static Vector2 velocity;
        private static Vector2 oldVelocity;
        /// <summary>
        /// Set by AfterCollision and read on the next tick to bounce off that axis.
        /// </summary>
        private static bool collideX;
        private static bool collideY;
        /// <summary>
        /// Health on the previous tick, compared each tick to detect damage.
        /// </summary>
        private static int _lastLife;

        internal static void Command(CommandContext command)
        {
            // With no argument the command toggles: an active mode stops, and an inactive one
            // starts chasing the nearest player.
            string rest = command.Rest.Trim();
            if (rest.Equals("off", System.StringComparison.OrdinalIgnoreCase)
                || rest.Equals("stop", System.StringComparison.OrdinalIgnoreCase) || (rest.Length == 0 && Active))
            {
                Stop();
                return;
            }
            // Set before Start, so a player name clears enemy mode and Start's message follows
            // whichever mode was chosen.
            _npcs = rest.Equals("attack", System.StringComparison.OrdinalIgnoreCase)
                || rest.Equals("npc", System.StringComparison.OrdinalIgnoreCase) || rest.Equals("npcs", System.StringComparison.OrdinalIgnoreCase);
            int wanted = -1;
            if (rest.Length > 0 && !_npcs)
            {
                Player found = ChatTools.FindPlayer(rest, out string error);
                // A failed lookup leaves the mode untouched, and the lookup's own error text is
                // preferred.
                if (found == null) { ClientChat.Error(error ?? "No player " + rest + "."); return; }
                wanted = found.whoAmI;
            }
            Start(wanted);
        }

        public static void Start(int target)
        {
            Player me = Main.LocalPlayer;
            if (NpcBrain.Active) NpcBrain.Stop(null);
            // Calling Start while already active only changes the target; AI state, velocity and
            // the health baseline reset only when the mode turns on.
            bool wasActive = Active;
            _target = target;
            Active = true;
            if (!wasActive)
            {
                System.Array.Clear(ai, 0, ai.Length);
                // Seeding from the player's current motion avoids a sudden stop, and seeding
                // _lastLife keeps the first tick from counting as damage.
                velocity = me.velocity; oldVelocity = velocity;
                direction = me.direction; directionY = 1;
                collideX = collideY = false;
                _lastLife = me.statLife;
            }
            ClientChat.Info(_npcs
                ? L10n.T("Pixie: you're a pixie after the closest enemy (none: the cursor). .pixie again stops.")
                : target >= 0
                ? L10n.F("Pixie: you're a pixie after {0}. .pixie again stops.", Main.player[target].name)
                : L10n.T("Pixie: you're a pixie after the closest player (alone: the cursor). .pixie again stops."));
        }

        public static void Stop()
        {
            // Does nothing when already inactive, so repeated stops print nothing.
            if (!Active) return;
            Active = false;
            Player me = Main.LocalPlayer;
            if (me.mount.Active && me.mount.Type == 61) me.mount.Dismount(me, false);
            int buff = me.FindBuffIndex(384);
            if (buff >= 0) me.DelBuff(buff);
            ClientChat.Info("Pixie: you're you again.");
        }

        /// <summary>Each client frame: drop a target that left and keep the buff 384 alive.</summary>
        public static void Update()
        {
            if (!Active) return;
            // Leaving for the main menu switches off without Stop, so no message shows and the
            // buff is not deleted here.
            if (Main.gameMenu) { Active = false; return; }
            Player me = Main.LocalPlayer;
            // Falling back to -1 makes Target pick the nearest player; a dead target is kept.
            if (_target >= 0 && (!Main.player[_target].active || _target == Main.myPlayer)) _target = -1;
            if (!me.dead)
            {
                // Renewed for 2 ticks each frame, so the buff lapses soon after this stops
                // renewing it.
                me.AddBuff(384, 2, false);
                if (!Combat.KillAura || Combat.KillAuraSize <= 0) Combat.KillBubble(1);
            }
        }

        /// <summary>The closest living, non-friendly, killable NPC — by distance.</summary>
        private static NPC ClosestEnemy(Player me)
        {
            NPC best = null;
            float bestDist = float.MaxValue;
            for (int i = 0; i < Main.maxNPCs; i++)
            {
                NPC n = Main.npc[i];
                // Skips friendly, town and invulnerable NPCs, anything with 5 or less max life,
                // and target dummies.
                if (!n.active || n.friendly || n.townNPC || n.dontTakeDamage || n.lifeMax <= 5 || n.type == NPCID.TargetDummy) continue;
                // Distance is |dx| + |dy|: an NPC 30 px right and 40 px up scores 70. Only a
                // strictly smaller score replaces best, so ties keep the lower index.
                float dist = System.Math.Abs(n.Center.X - me.Center.X) + System.Math.Abs(n.Center.Y - me.Center.Y);
                if (dist < bestDist) { bestDist = dist; best = n; }
            }
            return best;
        }

        /// <summary>Where the fairy flies: the target's hitbox — a real player, the closest enemy (.pixie attack) or the cursor as a fallback.</summary>
        private static Rectangle Target(Player me)
        {
            if (_npcs)
            {
                NPC npc = ClosestEnemy(me);
                if (npc != null) return npc.Hitbox;
                Vector2 cursor = Main.MouseWorld;
                // A 20 by 42 box centred on the mouse, so steering aims at the cursor itself.
                return new Rectangle((int)cursor.X - 10, (int)cursor.Y - 21, 20, 42);
            }
            Player player = _target >= 0 ? Main.player[_target] : null;
            if (player == null)
            {
                // No target: the closest living player, by distance — otherwise the cursor.
                float best = float.MaxValue;
                // Scans all 255 slots, skipping the local player and inactive, dead or ghost
                // players, with the same |dx| + |dy| distance.
                for (int i = 0; i < 255; i++)
                {
                    Player p = Main.player[i];
                    if (i == Main.myPlayer || !p.active || p.dead || p.ghost) continue;
                    float dist = System.Math.Abs(p.Center.X - me.Center.X) + System.Math.Abs(p.Center.Y - me.Center.Y);
                    if (dist < best) { best = dist; player = p; }
                }
            }
            if (player != null) return player.Hitbox;
            Vector2 c = Main.MouseWorld;
            return new Rectangle((int)c.X - 10, (int)c.Y - 21, 20, 42);
        }

        /// <summary>Whether the chosen player has pixies set to no aggro.</summary>
        private static bool NoAggro(Player me)
        {
            // False in enemy mode and when the nearest player is picked automatically.
            Player player = _target >= 0 && !_npcs ? Main.player[_target] : null;
            return player != null && player.npcTypeNoAggro[NPCID.Pixie];
        }

        /// <summary>Face toward the target on both axes.</summary>
        private static void TargetClosest(Player me, Rectangle target)
        {
            // Compares the target's centre with the player's centre; an exactly aligned target
            // gets 1 (right or down).
            direction = target.Center.X < me.position.X + me.width / 2 ? -1 : 1;
            directionY = target.Center.Y < me.position.Y + me.height / 2 ? -1 : 1;
        }

        private static bool SolidOrWet(int x, int y)
        {
            Tile tile = Framing.GetTileSafely(x, y);
            // Active solid tiles and any tile holding liquid both count as ground for the scans
            // below.
            return (tile.nactive() && Main.tileSolid[tile.type]) || tile.liquid > 0;
        }

        /// <summary>
        /// Runs right before collision: drive the player like a fairy — velocity, stuck breakout,
        /// dust and sound — then let the collision apply.
        /// </summary>
        public static void BeforeCollision(Player me)
        {
            if (!Active || me.whoAmI != Main.myPlayer || me.dead) return;
            // The target is worked out again on every tick, so nearest enemies and players can
            // change mid-flight.
            Rectangle target = Target(me);

            // Taking damage resets the stuck counter.
            bool hurt = me.statLife < _lastLife;
            _lastLife = me.statLife;
            Vector2 position = me.position;
            Vector2 myCenter = me.Center;
            // Damage zeroes the counter even during recovery, so recovery ends at once and stuck
            // checks restart.
            if (hurt) ai[2] = 0f;

            bool stuckRange = false;
            // While ai[2] is not negative, the player counts as stuck when within 16 px of the
            // saved X (or moving against direction) and within 40 px of the saved Y. After 30
            // stuck ticks it falls; at 60, ai[2] becomes -200 and it turns around, then counts up
            // for 200 ticks before normal steering resumes.
            if (ai[2] >= 0f)
            {
                int distance = 16;
                bool stuckX = false;
                bool stuckY = false;
                if (position.X > ai[0] - distance && position.X < ai[0] + distance) stuckX = true;
                else if ((velocity.X < 0f && direction > 0) || (velocity.X > 0f && direction < 0)) stuckX = true; // moving away
                distance += 24;
                if (position.Y > ai[1] - distance && position.Y < ai[1] + distance) stuckY = true;
                if (stuckX && stuckY)
                {
                    ai[2] += 1f;
                    if (ai[2] >= 30f) stuckRange = true;
                    if (ai[2] >= 60f)
                    {
                        ai[2] = -200f;
                        // Turn around.
                        direction *= -1;
                        velocity.X *= -1f;
                        collideX = false;
                    }
                }
                else
                {
                    // Leaving the window re-anchors the stuck spot here and restarts the count.
                    ai[0] = position.X;
                    ai[1] = position.Y;
                    ai[2] = 0f;
                }
                TargetClosest(me, target);
            }
            else
            {
                ai[2] += 1f;
                // TargetClosest is skipped in recovery, so directionY keeps its last value.
                direction = target.Center.X > myCenter.X ? -1 : 1; // face away from the target while recovering
            }

            // Scan four tiles down from the feet, two tiles ahead on the way.
            int checkX = (int)(myCenter.X / 16f) + direction * 2;
            int checkY = (int)(me.Bottom.Y / 16f);
            bool shouldFall = true;
            bool onTopOfTiles = false;
            int space = 4;
            // Dust appears on about one tick in six and the sound on one in forty.
            if (Main.rand.Next(6) == 0)
            {
                int dust = Dust.NewDust(position, me.width, me.height, 55, 0f, 0f, 200, default, 1f);
                Main.dust[dust].velocity *= 0.3f;
            }
            if (Main.rand.Next(40) == 0) SoundEngine.PlaySound(27, (int)position.X, (int)position.Y, 1, 1f, 0f);
            // The ground scan runs only while the feet are below the target's top, so above it
            // shouldFall stays true. Rows checkY to checkY+3 are checked, and a hit in the first
            // two rows marks the player as resting on tiles.
            if (me.Bottom.Y > target.Top)
            {
                for (int y = checkY; y < checkY + space; y++)
                {
                    if (SolidOrWet(checkX, y))
                    {
                        if (y <= checkY + 1) onTopOfTiles = true;
                        shouldFall = false;
                        break;
                    }
                }
            }
            // With a no-aggro target, ground in the first two rows steers up (-1) and no ground
            // steers down (1).
            if (NoAggro(me))
            {
                bool inTile = false;
                for (int y = checkY; y < checkY + space - 2; y++)
                    if (SolidOrWet(checkX, y)) { inTile = true; break; }
                directionY = (!inTile).ToDirectionInt();
            }
            if (stuckRange) { onTopOfTiles = false; shouldFall = true; } // the stuck breakout: just fall

            // Falling adds 0.2 per tick, up to 2 down; otherwise upward push applies only when
            // steering up while moving down, or when resting on tiles, capped at 4 up.
            if (shouldFall)
            {
                velocity.Y += 0.2f;
                if (velocity.Y > 2f) velocity.Y = 2f;
            }
            else
            {
                if (directionY < 0 && velocity.Y > 0f || onTopOfTiles) velocity.Y -= 0.2f;
                if (velocity.Y < -4f) velocity.Y = -4f;
            }

            if (me.wet)
            {
                velocity.Y -= 0.2f;
                if (velocity.Y < -2f) velocity.Y = -2f;
            }

            // A horizontal hit bounces at 40% of the speed before collision, with at least 1
            // px/tick against the facing: oldVelocity.X of 2 while facing right gives -0.8, raised
            // to -1.
            if (collideX)
            {
                velocity.X = oldVelocity.X * -0.4f;
                if (direction == -1 && velocity.X > 0f && velocity.X < 1f) velocity.X = 1f;
                if (direction == 1 && velocity.X < 0f && velocity.X > -1f) velocity.X = -1f;
            }

            if (collideY)
            {
                // Bounces at 25% with a magnitude of at least 1: oldVelocity.Y of 3 gives -0.75,
                // which becomes -1.
                velocity.Y = oldVelocity.Y * -0.25f;
                if (velocity.Y > 0f && velocity.Y < 1f) velocity.Y = 1f;
                if (velocity.Y < 0f && velocity.Y > -1f) velocity.Y = -1f;
            }

            // Acceleration toward direction/directionY, capped at 3 px/tick on X and 1.5 on Y.
            float max = 3f;
            // Turning against current motion slows the change: at X = 1 steering left gives 1 -
            // 0.1 + 0.05 = 0.95. A speed already beyond the cap in the steered direction skips the
            // branch and is left as it is.
            if (direction == -1 && velocity.X > 0f - max)
            {
                velocity.X -= 0.1f;
                if (velocity.X > max) velocity.X -= 0.1f;
                else if (velocity.X > 0f) velocity.X += 0.05f;
                if (velocity.X < 0f - max) velocity.X = 0f - max;
            }
            else if (direction == 1 && velocity.X < max)
            {
                velocity.X += 0.1f;
                if (velocity.X < 0f - max) velocity.X += 0.1f;
                else if (velocity.X < 0f) velocity.X -= 0.05f;
                if (velocity.X > max) velocity.X = max;
            }
            // The vertical step mirrors the horizontal one with smaller steps (0.04, 0.05, 0.03)
            // and a 1.5 cap.
            max = 1.5f;
            if (directionY == -1 && velocity.Y > 0f - max)
            {
                velocity.Y -= 0.04f;
                if (velocity.Y > max) velocity.Y -= 0.05f;
                else if (velocity.Y > 0f) velocity.Y += 0.03f;
                if (velocity.Y < 0f - max) velocity.Y = 0f - max;
            }
            else if (directionY == 1 && velocity.Y < max)
            {
                velocity.Y += 0.04f;
                if (velocity.Y < 0f - max) velocity.Y += 0.05f;
                else if (velocity.Y < 0f) velocity.Y -= 0.03f;
                if (velocity.Y > max) velocity.Y = max;
            }

            // AfterCollision compares against this to tell which axes the collision changed.
            oldVelocity = velocity;
            me.velocity = velocity;
            me.direction = direction;
            // Moving fallStart to the current tile row every tick keeps the measured fall distance
            // at zero.
            me.fallStart = (int)(me.position.Y / 16f); // no fall damage
        }

        /// <summary>Runs right after collision: remember which axes the collision just stopped on.</summary>
        public static void AfterCollision(Player me)
        {
            if (!Active || me.whoAmI != Main.myPlayer || me.dead) return;
            // Any change on an axis counts as a hit. velocity is synced to what the game left, so
            // the next tick goes on from it.
            collideX = me.velocity.X != oldVelocity.X;
            collideY = me.velocity.Y != oldVelocity.Y;
            velocity = me.velocity;
        }
    }
}
