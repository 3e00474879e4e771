/*
 * Draws see-through rectangles over the collision boxes of active dropped items, NPCs, projectiles
 * and players, with a separate remembered setting for each category. DrawHitboxes walks the game's
 * entity arrays in that order and picks a color for each entity from its flags and size. It then
 * passes each rectangle to DrawEntityHitbox, which clips it to the screen, corrects it for flipped
 * gravity and paints a fill, a 2-pixel border, or both. Extra projectile rectangles are queued by
 * RecordExtraProjectileHitbox under a lock that the draw pass also takes. The draw pass empties
 * that queue each time, so a queued rectangle shows for one draw only.
 */
using System;
using System.Collections.Generic;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.GameContent;

namespace IxbeLia.Rendering
{
    /// <summary>
    /// Draws bounding-box overlays for items, NPCs, projectiles and players.
    /// </summary>
    public static class Hitboxes
    {
        /// <summary>Extra projectile rectangles to display on the next draw.</summary>
        public static readonly List<Rectangle> ExtraProjHitboxes = new List<Rectangle>();

        /// <summary>
        /// Each flag turns on one category in DrawHitboxes, and AnyHitboxesShown ORs all four
        /// together.
        /// </summary>
        [Setting("RenderPlayerHitboxes", Remembered = true)] public static bool PlayerHitboxes;
        [Setting("RenderNpcHitboxes", Remembered = true)] public static bool NpcHitboxes;
        [Setting("RenderProjectileHitboxes", Remembered = true)] public static bool ProjectileHitboxes;
        [Setting("RenderDroppedItemHitboxes", Remembered = true)] public static bool ItemHitboxes;

        /// <summary>
        /// 0 draws only a border, 1 draws the border plus a faint fill at 0.15 of the color, and 2
        /// draws only a fill at 0.4. Boxes under 3 pixels in either dimension always get the
        /// fill-only style.
        /// </summary>
        [Setting("HitboxRenderType", Remembered = true, Min = 0, Max = 2)] public static int HitBoxesTexture;

        /// <summary>
        /// Gates RecordExtraProjectileHitbox and is flipped by ExtraProjectileHitboxesCommand.
        /// Unlike the flags above it has no Setting attribute.
        /// </summary>
        public static bool UseExtraProjHitboxes;

        public static bool AnyHitboxesShown => PlayerHitboxes || NpcHitboxes || ProjectileHitboxes || ItemHitboxes;

        public static void RecordExtraProjectileHitbox(Rectangle rect)
        {
            // Nothing is queued unless extra mode and projectile hitboxes are both on, or on a
            // dedicated server, which does no drawing.
            if (!UseExtraProjHitboxes || !ProjectileHitboxes || Main.dedServ)
                return;
            lock (ExtraProjHitboxes)
            {
                // The cap of 2000 keeps the list bounded between draws. Contains is a linear scan,
                // so a duplicate rectangle is skipped after up to 2000 comparisons.
                if (ExtraProjHitboxes.Count < 2000 && !ExtraProjHitboxes.Contains(rect))
                    ExtraProjHitboxes.Add(rect);
            }
        }

        public static void DrawHitboxes(SpriteBatch spriteBatch)
        {
            // Any exception thrown while drawing is swallowed by the empty catch, which also skips
            // the rest of this pass. If that happens before the extra queue is cleared, its
            // rectangles stay for a later pass.
            try
            {
                if (ItemHitboxes)
                {
                    for (int i = 0; i < Main.maxItems; i++)
                    {
                        WorldItem item = Main.item[i];
                        if (item == null || !item.active) continue;

                        // XNA Color times a float scales all four channels, alpha included. For
                        // example, (130, 0, 255, 255) times 0.75 gives (97, 0, 191, 191), while
                        // tiny items keep 0.95 so they stay visible.
                        float m = item.width > 4 && item.height > 4 ? 0.75f : 0.95f;
                        DrawEntityHitbox(spriteBatch, item.Hitbox, new Color(130, 0, 255) * m);
                    }
                }

                if (NpcHitboxes)
                {
                    for (int i = 0; i < Main.maxNPCs; i++)
                    {
                        NPC npc = Main.npc[i];
                        if (!npc.active) continue;

                        bool big = npc.width > 4 && npc.height > 4;
                        Color color = Color.Red * (big ? 0.85f : 0.95f);

                        // The checks run in priority order: critter, town or friendly is green,
                        // then harmless (damage at or below 0) is orange, then invulnerable is
                        // dark red, otherwise red. A friendly NPC that also ignores damage is
                        // therefore still green.
                        if (npc.CountsAsACritter || npc.townNPC || npc.friendly)
                            color = new Color(0, 255, 0) * (big ? 0.75f : 0.85f);
                        else if (npc.damage <= 0)
                            color = Color.Orange * (big ? 0.75f : 0.85f);
                        else if (npc.dontTakeDamage)
                            color = new Color(70, 0, 0) * (big ? 0.85f : 0.95f);

                        DrawEntityHitbox(spriteBatch, npc.Hitbox, color);
                    }
                }

                if (ProjectileHitboxes)
                {
                    for (int i = 0; i < Main.maxProjectiles; i++)
                    {
                        Projectile proj = Main.projectile[i];
                        if (!proj.active) continue;

                        bool big = proj.width > 4 && proj.height > 4;
                        // Factors above 1 push channels toward their 255 limit and brighten the
                        // color instead of fading it. Hostile projectiles win over the owner
                        // check, so only non-hostile projectiles of the local player turn lime
                        // green.
                        Color color = Color.Gold * (big ? 1.25f : 1f);

                        if (proj.hostile)
                            color = new Color(255, 0, 100) * (big ? 0.85f : 1.25f);
                        else if (proj.owner == Main.myPlayer)
                            color = Color.LimeGreen * (big ? 0.65f : 1.25f);

                        DrawEntityHitbox(spriteBatch, proj.Hitbox, color);
                    }

                    // Drawing and clearing happen inside the same lock the recorder uses, so
                    // rectangles added during this loop cannot be lost between the two steps.
                    lock (ExtraProjHitboxes)
                    {
                        foreach (Rectangle rect in ExtraProjHitboxes)
                            DrawEntityHitbox(spriteBatch, rect, new Color(220, 80, 0) * (rect.Width > 4 && rect.Height > 4 ? 0.6f : 0.85f));
                        ExtraProjHitboxes.Clear();
                    }
                }

                if (PlayerHitboxes)
                {
                    // The player array is walked over 255 slots. The local player is skipped here
                    // and drawn last, so its box sits on top of the others.
                    for (int i = 0; i < 255; i++)
                    {
                        Player player = Main.player[i];
                        if (!player.active || i == Main.myPlayer) continue;

                        Color color = player.dead || player.ghost
                            ? Color.DarkGray * 0.65f
                            : Color.Turquoise * 0.75f;
                        DrawEntityHitbox(spriteBatch, player.Hitbox, color);
                    }

                    Player me = Main.LocalPlayer;
                    // The hue is GlobalTimeWrappedHourly times 0.25, wrapped to [0, 1), so a
                    // living local player cycles through the full rainbow every 4 units of that
                    // timer.
                    Color myColor = me.dead || me.ghost
                        ? Color.DarkGray * 0.65f
                        : Main.hslToRgb(Main.GlobalTimeWrappedHourly * 0.25f % 1f, 1f, 0.5f) * 0.65f;
                    DrawEntityHitbox(spriteBatch, me.Hitbox, myColor);
                }
            }
            catch { }
        }

        private static void DrawEntityHitbox(SpriteBatch spriteBatch, Rectangle rect, Color color)
        {
            // Inflate(-2, -2) shrinks each dimension by 4, and the border is then drawn 2 pixels
            // outside the shrunken box. For example, a 20x30 box at (100, 200) becomes 16x26 at
            // (102, 202), and its borders cover x 100–101 and 118–119, inside the original box.
            bool drawWithoutBorder = HitBoxesTexture == 2 || rect.Width < 3 || rect.Height < 3;
            if (!drawWithoutBorder)
                rect.Inflate(-2, -2);

            // The world rectangle and the view rectangle (one pixel larger each way) go through
            // the same gravity mapping, so their intersection is what is visible. A zero-size
            // intersection means the box is off screen.
            Rectangle reverseGravityRect = Main.ReverseGravitySupport(rect);
            Rectangle screenRect = Main.ReverseGravitySupport(new Rectangle((int)Main.screenPosition.X,
                (int)Main.screenPosition.Y, Main.screenWidth + 1, Main.screenHeight + 1));
            Rectangle drawRect = Rectangle.Intersect(screenRect, reverseGravityRect);
            if (drawRect.Width == 0 || drawRect.Height == 0) return;

            // The clipped box moves from world to screen coordinates.
            drawRect.Offset(-screenRect.X, -screenRect.Y);

            // Flipped gravity mirrors the screen vertically. With screenHeight 1080, Y 100 and
            // height 50, Y becomes 980 and then 980 + 1 - 50 = 931, so the span 931–980 mirrors
            // 100–149.
            if (Main.LocalPlayer.gravDir == -1)
            {
                drawRect.Y = Main.screenHeight - drawRect.Y;
                drawRect.Y += 1 - drawRect.Height;
            }

            Texture2D pixel = TextureAssets.MagicPixel.Value;
            if (HitBoxesTexture == 1 || drawWithoutBorder)
                spriteBatch.Draw(pixel, drawRect, color * (drawWithoutBorder ? 0.4f : 0.15f));

            if (!drawWithoutBorder)
            {
                // The four strips are above, below, left of and right of drawRect, each 2 pixels
                // thick and lying outside it.
                spriteBatch.Draw(pixel, new Rectangle(drawRect.X, drawRect.Y - 2, drawRect.Width, 2), color);
                spriteBatch.Draw(pixel, new Rectangle(drawRect.X, drawRect.Y + drawRect.Height, drawRect.Width, 2), color);
                spriteBatch.Draw(pixel, new Rectangle(drawRect.X - 2, drawRect.Y, 2, drawRect.Height), color);
                spriteBatch.Draw(pixel, new Rectangle(drawRect.X + drawRect.Width, drawRect.Y, 2, drawRect.Height), color);
            }
        }

        internal static void ExtraProjectileHitboxesCommand(CommandContext command)
        {
            // The message reminds the user to enable projectile hitboxes, because both recording
            // and drawing of extra rectangles need that flag.
            UseExtraProjHitboxes = !UseExtraProjHitboxes;
            ClientChat.Info("Rendering extra projectile hitboxes " + (UseExtraProjHitboxes ? "en" : "dis") + "abled"
                + (UseExtraProjHitboxes && !ProjectileHitboxes ? " (turn on Projectile Hitboxes in Render)" : ""));
        }
    }
}
