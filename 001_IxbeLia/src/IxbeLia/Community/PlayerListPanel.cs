/*
 * Draws a top-right list of every active player, with a client badge, a health bar and a distance,
 * plus life, mana and defense text under each player's feet. It also holds the chat commands that
 * toggle these views and print a report of detected clients. Packet hooks mark players as zMod or
 * TerraAngel users when their packets match fixed patterns, and record when each player's last
 * zone packet arrived. DrawPlayerList and DrawPlayerVitals run only while their flags are on, and
 * those flags are flipped by the command methods. PlayerListPushDown gives other layout the list's
 * height, and DrawPlayerList uses the same row height and player count.
 */
using IxbeLia.Core;
using IxbeLia.Languages;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ReLogic.Graphics;
using Terraria;
using Terraria.DataStructures;
using Terraria.GameContent;
using Terraria.GameInput;
using Terraria.Graphics;
using Terraria.UI.Chat;
using static IxbeLia.Core.ClientChat;
using static IxbeLia.Languages.L10n;

namespace IxbeLia.Community
{
    public static class PlayerListPanel
    {
        private const int ListRowHeight = 24;
        private const int ListWidth = 250;
        private static readonly Color ClientBadge = new Color(120, 200, 255);
        private static readonly Color ZModBadge = new Color(230, 150, 255);
        private static readonly Color TerraAngelBadge = new Color(255, 128, 77);
        // Last zone packet time seen from each player index, used for the .clients report.
        private static readonly uint[] _lastZonePacket = new uint[Main.maxPlayers + 1];
        public static int PrevPlrCount;
        // Whether to draw the small panel listing everyone in the world (name, a colored
        // badge for who is using IxbeLia/zMod, and a health bar). Toggled with the
        // "playerlist" command; off by default.
        public static bool ShowPlayerList;

        [Setting("ShowPlayerVitals", Remembered = true)]
        public static bool PlayerVitalStatsUI;

        [Setting("TrackPlayers", Remembered = true)]
        public static bool PlayerTracker;

        // Whether other clients are told that you use IxbeLia.
        [Setting("InformOtherClients")]
        public static bool ShareMyInfo = true;

        private static bool PlayerListShown
        {
            get
            {
                // The list is also hidden while the game menu, the fullscreen map or the inventory
                // is open, so the panel never covers those screens.
                return ShowPlayerList && !Main.gameMenu && !Main.mapFullscreen && !Main.playerInventory;
            }
        }

        // Vertical space taken by the player list while it is shown; zero while it is hidden.
        public static int PlayerListPushDown
        {
            get
            {
                if (!PlayerListShown)
                {
                    return 0;
                }
                int playerCount = PlayerListCount();
                if (playerCount == 0)
                {
                    return 0;
                }
                // The 34 is the panel's header and padding from DrawPlayerList, and the 8 is extra
                // margin below it; with 3 players this is 24 * 3 + 34 + 8 = 114.
                return ListRowHeight * playerCount + 34 + 8;
            }
        }

        public static void DrawPlayerList(SpriteBatch spriteBatch)
        {
            if (!PlayerListShown)
            {
                return;
            }
            DynamicSpriteFont font = FontAssets.MouseText.Value;
            Texture2D pixel = TextureAssets.MagicPixel.Value;
            const int rowHeight = ListRowHeight;
            int listWidth = ListWidth;
            int playerCount = PlayerListCount();
            int panelHeight = rowHeight * playerCount + 34;
            if (playerCount == 0)
            {
                return;
            }
            // The background runs from left - 8 to left + 258, so its right edge sits at
            // screenWidth - 14.
            int left = Main.screenWidth - 272;
            // Rows are laid out from top, while the background and title start 26 px higher, at
            // PlayerListTop itself.
            int top = PlayerListTop + 26;
            // Background panel with a thin accent edge and a darker tint so the list
            // stays readable over busy terrain.
            spriteBatch.Draw(pixel, new Rectangle(left - 8, top - 26, listWidth + 16, panelHeight), new Color(15, 20, 45) * 0.82f);
            spriteBatch.Draw(pixel, new Rectangle(left - 8, top - 26, listWidth + 16, 2), new Color(120, 160, 255) * 0.6f);
            ChatManager.DrawColorCodedStringWithShadow(spriteBatch, font, T("Players (" + playerCount + ")"), new Vector2(left, top - 22), new Color(200, 220, 255), 0f, Vector2.Zero, Vector2.One, -1f, 2f);
            int drawn = 0;
            for (int i = 0; i < Main.maxPlayers; i++)
            {
                Terraria.Player plr = Main.player[i];
                if (!plr.active)
                {
                    continue;
                }
                // The row position uses the count of rows drawn so far, not the slot index, so
                // empty slots between players leave no gaps.
                float rowY = top + 6 + drawn * rowHeight;
                // Kind values follow PrintClients: 1 IxbeLia, 2 zMod, 3 TerraAngel; 0 gets no
                // badge.
                int kind = plr.IxbeLiaKind;
                if (kind != 0)
                {
                    // Colored edge and letter badge for players using a known client.
                    Color legendColor = kind == 2 ? ZModBadge : (kind == 1 ? ClientBadge : TerraAngelBadge);
                    string legend = kind == 2 ? "Z" : (kind == 1 ? "I" : "T");
                    spriteBatch.Draw(pixel, new Rectangle(left, (int)rowY, 18, 18), legendColor * 0.3f);
                    spriteBatch.Draw(pixel, new Rectangle(left, (int)rowY, 18, 2), legendColor * 0.8f);
                    spriteBatch.Draw(pixel, new Rectangle(left, (int)rowY + 16, 18, 2), legendColor * 0.8f);
                    ChatManager.DrawColorCodedStringWithShadow(spriteBatch, font, T(legend), new Vector2(left + 5, rowY - 3), legendColor, 0f, Vector2.Zero, new Vector2(0.9f), -1f, 2f);
                }
                // Your own name is tinted yellow, and a PvP-hostile name is blended halfway toward
                // red.
                Color nameColor = i == Main.myPlayer ? new Color(255, 240, 150) : Color.White;
                if (plr.hostile)
                {
                    nameColor = Color.Lerp(nameColor, new Color(255, 120, 120), 0.5f);
                }
                string name = plr.name ?? "?";
                // Names longer than 18 characters are cut to 17 plus an ellipsis; a 20-character
                // name shows its first 17 characters and then "…".
                if (name.Length > 18)
                {
                    name = name.Substring(0, 17) + "…";
                }
                ChatManager.DrawColorCodedStringWithShadow(spriteBatch, font, T(name), new Vector2(left + rowHeight, rowY - 3), nameColor, 0f, Vector2.Zero, new Vector2(0.85f), -1f, 2f);
                const int barWidth = 60;
                int barX = left + listWidth - barWidth;
                // The fill fraction is 0 when max life is 0, which avoids dividing by zero, and is
                // clamped to 0..1; at 150/400 life it is 0.375, so 22 of 60 px are filled, colored
                // 37.5% of the way from red to green.
                float frac = plr.statLifeMax2 > 0 ? MathHelper.Clamp(plr.statLife / (float)plr.statLifeMax2, 0f, 1f) : 0f;
                spriteBatch.Draw(pixel, new Rectangle(barX, (int)rowY + 4, barWidth, 10), new Color(60, 20, 20) * 0.9f);
                spriteBatch.Draw(pixel, new Rectangle(barX, (int)rowY + 4, (int)(barWidth * frac), 10), Color.Lerp(new Color(220, 60, 60), new Color(80, 220, 90), frac));
                if (i != Main.myPlayer)
                {
                    // Distance is pixels divided by 16, the tile size, so 800 px shows as "50m";
                    // it is left out on your own row.
                    int dist = (int)(Vector2.Distance(plr.Center, Main.LocalPlayer.Center) / 16f);
                    ChatManager.DrawColorCodedStringWithShadow(spriteBatch, font, T(dist + "m"), new Vector2(barX - 44, rowY - 3), new Color(160, 175, 200), 0f, Vector2.Zero, new Vector2(0.7f), -1f, 2f);
                }
                drawn++;
            }
        }

        // Y at which the player list starts, below the minimap when it is shown.
        private static int PlayerListTop
        {
            get
            {
                // Starts at 229 when the minimap is in style 1 and enabled, and at -32 otherwise;
                // with the +120 below, the list begins at y 349 or y 88.
                int top = Main.mapStyle == 1 && Main.mapEnabled ? 229 : -32;
                return top + 74 + 52 - 6;
            }
        }

        /// <summary>
        /// Counts active players with the same test that DrawPlayerList's loop uses, so the
        /// computed height matches the number of rows drawn.
        /// </summary>
        private static int PlayerListCount()
        {
            int count = 0;
            for (int i = 0; i < Main.maxPlayers; i++)
            {
                if (Main.player[i].active)
                {
                    count++;
                }
            }
            return count;
        }

        public static void DrawPlayerVitals()
        {
            // Draws every other player's vitals first and the local player's last, so under the
            // deferred batch your own text lands on top.
            if (Main.gameMenu || Main.mapFullscreen || !PlayerVitalStatsUI)
            {
                return;
            }
            try
            {
                // The batch must already be begun when this runs. It is restarted with the UI
                // scale matrix and left open afterward, and any exception is swallowed so a failed
                // draw does not reach the caller.
                Main.spriteBatch.End();
                Main.spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, Main.UIScaleMatrix);
                // Screen size and position are read while world zoom is active, and then UI zoom
                // is restored before drawing.
                PlayerInput.SetZoom_World();
                int screenWidth = Main.screenWidth;
                int screenHeight = Main.screenHeight;
                Vector2 screenPosition = Main.screenPosition;
                PlayerInput.SetZoom_UI();
                for (int i = 0; i < Main.maxPlayers; i++)
                {
                    Terraria.Player p = Main.player[i];
                    if (p.active && i != Main.myPlayer)
                    {
                        DrawPlayerVitals_Inner(p, screenWidth, screenHeight, screenPosition);
                    }
                }
                DrawPlayerVitals_Inner(Main.LocalPlayer, screenWidth, screenHeight, screenPosition);
            }
            catch { }
        }

        private static void DrawPlayerVitals_Inner(Terraria.Player player, int screenWidth, int screenHeight, Vector2 screenPosition)
        {
            if (player.dead || player.ghost)
            {
                return;
            }
            float uIScale = Main.UIScale;
            SpriteViewMatrix gameViewMatrix = Main.GameViewMatrix;
            Color color = new Color(255f, 255f, 255f) * 0.65f;
            // The three leading spaces and the wide gaps leave room for the heart, mana and third
            // icon, which are drawn over the text.
            string text = string.Concat("   ", player.statLife, "/", player.statLifeMax2, "    ", player.statMana, "/", player.statManaMax2, "    ", player.statDefense);
            string hpText = string.Concat(player.statLife, "/", player.statLifeMax2, " ");
            string mpText = string.Concat(player.statMana, "/", player.statManaMax2, " ");
            Vector2 origin = FontAssets.DeathText.Value.MeasureString(T(text)) / 2f;
            // The extra term reduces to a tenth of the text width for any nonzero zoom; for 300 px
            // wide text, origin.X is 150 - 30 = 120.
            origin.X -= FontAssets.DeathText.Value.MeasureString(T(text)).X / (5f * gameViewMatrix.Zoom.X) * (gameViewMatrix.Zoom.X / 2f);
            // The text starts 42 px below the feet. It goes 24 px lower under reversed gravity,
            // and 16 px more (8 under reversed gravity) for another player who is below full life.
            float lineOffset = 42f;
            if (Main.LocalPlayer.gravDir == -1f)
            {
                lineOffset += 24f;
            }
            if (player.statLife < player.statLifeMax2 && player.whoAmI != Main.myPlayer)
            {
                lineOffset += ((Main.LocalPlayer.gravDir != -1f) ? 16f : 8f);
            }
            Vector2 screenCenter = new Vector2(screenWidth / 2 + screenPosition.X, screenHeight / 2 + screenPosition.Y);
            Vector2 bottomLeft = player.BottomLeft;
            // Pushes the point away from the screen center in proportion to zoom; at zoom 2, a
            // point 100 px right of center ends up 200 px right of it.
            bottomLeft += (bottomLeft - screenCenter) * (gameViewMatrix.Zoom - Vector2.One);
            Vector2 floatingTextPosition;
            floatingTextPosition.X = bottomLeft.X + player.width / 2 - origin.X / 2f - screenPosition.X;
            floatingTextPosition.Y = bottomLeft.Y - origin.Y - 2f + lineOffset - screenPosition.Y;
            Vector2 halfSize = FontAssets.DeathText.Value.MeasureString(T(text)) / 2f;
            // Adding and then removing a quarter of the text size around the division makes the
            // UI-scale correction pivot on that point rather than on the screen origin.
            floatingTextPosition += halfSize / 2f;
            floatingTextPosition *= 1f / uIScale;
            floatingTextPosition -= halfSize / 2f;
            if (Main.LocalPlayer.gravDir == -1f)
            {
                // Under reversed gravity the screen is flipped, so the Y coordinate is mirrored to
                // keep the text next to the player.
                floatingTextPosition.Y = (float)screenHeight - floatingTextPosition.Y;
            }
            floatingTextPosition = Utils.Floor(floatingTextPosition);
            ChatManager.DrawColorCodedStringWithShadow(Main.spriteBatch, FontAssets.MouseText.Value, T(text), floatingTextPosition, color, 0f, Vector2.Zero, Vector2.One, -1f, 2f);
            // The larger heart texture is used once base max life (statLifeMax, not statLifeMax2)
            // exceeds 400.
            Main.spriteBatch.Draw((player.statLifeMax > 400) ? TextureAssets.Heart2.Value : TextureAssets.Heart.Value, floatingTextPosition, null, color, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
            // Each following icon is placed 21 px plus 0.4 of the preceding number's DeathText
            // width to the right of the one before it.
            Vector2 position = new Vector2(floatingTextPosition.X + 21f + FontAssets.DeathText.Value.MeasureString(T(hpText)).X * 0.4f, floatingTextPosition.Y - 1.5f);
            Main.spriteBatch.Draw(TextureAssets.Mana.Value, position, null, color, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
            Vector2 position2 = new Vector2(position.X + 21f + FontAssets.DeathText.Value.MeasureString(T(mpText)).X * 0.4f, floatingTextPosition.Y);
            Main.spriteBatch.Draw(TextureAssets.Extra[58].Value, position2, null, color, 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0f);
        }

        internal static void PlayerListCommand(CommandContext command)
        {
            TogglePlayerList();
        }

        public static void TogglePlayerList()
        {
            ShowPlayerList = !ShowPlayerList;
            Info("Player List " + (ShowPlayerList ? "shown" : "hidden") + " (.playerlist).");
        }

        // --- Communication -------------------------------------------------------------
        internal static void ClientsCommand(CommandContext command)
        {
            PrintClients();
        }

        // Reports which players are using IxbeLia, zMod, or TerraAngel.
        internal static void PrintClients()
        {
            Info("Clients detected (zMod announces itself when it joins, then every 15 s):");
            for (int i = 0; i < Main.maxPlayers; i++)
            {
                Terraria.Player p = Main.player[i];
                if (!p.active)
                {
                    continue;
                }
                int kind = p.IxbeLiaKind;
                string client;
                switch (kind)
                {
                    case 3:
                        client = "TerraAngel";
                        break;
                    case 2:
                        client = "zMod";
                        break;
                    case 1:
                        client = "IxbeLia";
                        break;
                    default:
                        client = "vanilla / unknown";
                        break;
                }
                if (i == Main.myPlayer)
                {
                    // Your own line always reads "you", but its color still comes from your kind.
                    client = "you";
                }
                // Age is in game updates divided by 60, so a packet seen 900 updates ago reads "15
                // s ago"; a stored 0 counts as no packet at all.
                string note = i == Main.myPlayer ? "" : (_lastZonePacket[i] == 0 ? "  (no zone packet yet)" : "  (last zone packet " + ((Main.GameUpdateCount - _lastZonePacket[i]) / 60) + " s ago)");
                // Unlike the panel, kinds other than 1, 2 and 3 are shown in white here.
                Main.NewText(T("  " + p.name + ": " + client + note), kind == 3 ? TerraAngelBadge : (kind == 1 ? ClientBadge : (kind == 2 ? ZModBadge : Color.White)));
            }
        }

        internal static void InformOthersCommand(CommandContext command)
        {
            ShareMyInfo = !ShareMyInfo;
            // Saved right away, so the new choice is written out as soon as it is toggled.
            ClientSettings.Save();
            Info("Inform other clients you use IxbeLia: " + (ShareMyInfo ? "yes (you show up in their Player List)" : "no (hidden)"));
        }

        internal static void PlayerVitalsCommand(CommandContext command)
        {
            PlayerVitalStatsUI = !PlayerVitalStatsUI;
            Info("Player vitals " + (PlayerVitalStatsUI ? "en" : "dis") + "abled.");
        }

        internal static void PlayerTrackerCommand(CommandContext command)
        {
            PlayerTracker = !PlayerTracker;
            Info("Player Tracker " + (PlayerTracker ? "En" : "Dis") + "abled");
        }

        public static void OnZonePacket(int index)
        {
            // The uint cast makes negative indexes fail the same bound check. Every valid slot
            // gets a timestamp, but the zMod flag is set only for other players whose zone5[1] bit
            // is set.
            if ((uint)index >= (uint)Main.maxPlayers) { return; }
            Terraria.Player p = Main.player[index];
            _lastZonePacket[index] = Main.GameUpdateCount;
            if (index != Main.myPlayer && p.zone5[1])
            {
                p.zModDetected = true;
            }
        }

        public static void OnControlsPacket(int index)
        {
            if ((uint)index >= (uint)Main.maxPlayers || index == Main.myPlayer) { return; }
            Terraria.Player p = Main.player[index];
            // The TerraAngel flag is set only when the synced camera target equals this exact
            // fixed vector.
            if (p.netCameraTarget.HasValue && p.netCameraTarget.Value == new Vector2(-114514f, -1919810f))
            {
                p.terraAngelDetected = true;
            }
        }

        public static void OnHurtPacket(int index, PlayerDeathReason reason, int damage)
        {
            if ((uint)index >= (uint)Main.maxPlayers || index == Main.myPlayer) { return; }
            // The TerraAngel flag is set only for exactly 1 damage whose reason names source NPC
            // index 203.
            if (damage == 1 && reason != null && reason.SourceNPCIndex == 203)
            {
                Main.player[index].terraAngelDetected = true;
            }
        }
    }
}
