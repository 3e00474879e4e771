/*
 * Holds the settings for the two Discord profile lines and draws the page that edits them.
 * Describe builds the lines from the game state and these settings. Draw shows a switch card for
 * each flag, a field for OwnLine, and a preview filled from Describe, so the preview always
 * matches its output. Every change is stored at once through ClientSettings.Save.
 */
using System.Linq;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Hub
{
    /// <summary>
    /// The Discord page: what your Discord profile says you are playing (the server, how many players,
    /// your character, a line of your own), with a preview of those two lines.
    /// </summary>
    internal static class HubDiscord
    {
        [Setting("DiscordPresence")] public static bool Enabled = true;
        [Setting("DiscordShowServer")] public static bool ShowServer = true;
        [Setting("DiscordShowPlayers")] public static bool ShowPlayers = true;
        [Setting("DiscordShowCharacter")] public static bool ShowCharacter = true;
        [Setting("DiscordLine")] public static string OwnLine = "";

        private static HubTheme Theme => HubTheme.Current;

        /// <summary>The profile's two lines, from what is on: where you play, and who with.</summary>
        public static string[] Describe()
        {
            // When disabled, an empty array is returned, and Draw then shows "Nothing is shown.".
            if (!Enabled) return new string[0];
            string where = Main.gameMenu ? "In the menu"
                : Main.netMode == NetmodeID.SinglePlayer ? "Single player" + (ShowServer ? ": " + Main.worldName : "")
                : "Online" + (ShowServer ? ": " + Main.worldName : "");
            // The player count is added only in a multiplayer world, counting active non-null
            // entries, for example "Online: name (3 players)".
            if (!Main.gameMenu && Main.netMode != NetmodeID.SinglePlayer && ShowPlayers)
                where += " (" + Main.player.Count(p => p != null && p.active) + " players)";
            // A non-blank own line wins. Otherwise the character's name is used when shown and in
            // a world, and in any other case ClientInfo.DisplayName.
            string who = OwnLine.Trim().Length > 0 ? OwnLine.Trim()
                : ShowCharacter && !Main.gameMenu && Main.LocalPlayer != null ? "Playing as " + Main.LocalPlayer.name : ClientInfo.DisplayName;
            return new[] { where, who };
        }

        public static int Draw(SpriteBatch sb, int x, int y, int width)
        {
            int top = y;
            y += Switch(sb, "discord:on", "Show on Discord", "Your Discord profile shows that you play IxbeLia.", Enabled, v => Enabled = v, x, y, width);
            y += Switch(sb, "discord:server", "The World", "The world or server you are in.", ShowServer, v => ShowServer = v, x, y, width);
            y += Switch(sb, "discord:players", "Players Online", "How many players are with you.", ShowPlayers, v => ShowPlayers = v, x, y, width);
            y += Switch(sb, "discord:character", "My Character", "The name of the character you play.", ShowCharacter, v => ShowCharacter = v, x, y, width);
            HubKit.Text(sb, "My own line (instead of the character)", x, y + 4, Theme.Muted, 0.72f);
            string typed = HubKit.Field(sb, "discord:line", new Rectangle(x, y + 24, width, 30), OwnLine, "Building a castle...", 60);
            // Saving happens only when the text changed, not on every frame.
            if (typed != OwnLine)
            {
                OwnLine = typed;
                ClientSettings.Save();
            }
            // The 64 covers the label, the 30-high field and their gaps.
            y += 64;
            Rectangle preview = new Rectangle(x, y, width, 70);
            HubKit.Box(sb, preview, new Color(30, 31, 34) * 0.95f);
            HubKit.Text(sb, "IxbeLia", preview.X + 14, preview.Y + 8, Color.White, 0.8f);
            string[] lines = Describe();
            if (lines.Length == 0) HubKit.Text(sb, "Nothing is shown.", preview.X + 14, preview.Y + 30, Theme.Muted, 0.7f);
            for (int i = 0; i < lines.Length; i++)
                HubKit.RawText(sb, lines[i], preview.X + 14, preview.Y + 28 + i * 18, Theme.Muted, 0.68f, width - 28);
            // The height includes the 70-high preview and an 8 gap below it.
            return y + preview.Height + 8 - top;
        }

        /// <summary>
        /// Draws one card with a switch and returns its height plus a 6 gap, so calls can be
        /// stacked.
        /// </summary>
        private static int Switch(SpriteBatch sb, string id, string title, string hint, bool on, System.Action<bool> set, int x, int y, int width)
        {
            Rectangle card = new Rectangle(x, y, width, 48);
            bool hot = HubInput.In(card);
            // The hover fade from Anim is scaled by 0.6, so even full hover blends only partway to
            // CardHover.
            HubKit.Box(sb, card, Color.Lerp(Theme.Card, Theme.CardHover, HubInput.Anim(id, hot) * 0.6f) * HubPrefs.Opacity);
            HubKit.Text(sb, title, card.X + 14, card.Y + 6, Color.White, 0.8f, width - 90);
            HubKit.Text(sb, hint, card.X + 14, card.Y + 27, Theme.Muted, 0.64f, width - 90);
            HubKit.Switch(sb, id, new Rectangle(card.Right - 60, card.Y + 12, 46, 24), on, hot);
            // The flag flips only while the card is hovered and HubInput.Hover(id) returns true,
            // and then it is saved and a tick is played.
            if (hot && HubInput.Hover(id))
            {
                set(!on);
                ClientSettings.Save();
                HubInput.Sound(SoundID.MenuTick);
            }
            return card.Height + 6;
        }
    }
}
