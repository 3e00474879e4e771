/*
 * Draws the IxbeLia Pipe card on the hub page and flips PipeNet.Enabled from its switch, saving
 * client settings right away. The status line is chosen from PipeNet.Enabled, the current net mode
 * and PipeNet.Ready. The card is followed by a wrapped note, and the method returns the total
 * height drawn so the caller can stack what comes next.
 */
using IxbeLia.Core;
using IxbeLia.Net.Pipe;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Hub
{
    /// <summary>The IxbeLia Pipe page: the one switch for everything that goes between IxbeLia players, and whether it is up.</summary>
    internal static class HubPipe
    {
        private static HubTheme Theme => HubTheme.Current;

        public static int Draw(SpriteBatch sb, int x, int y, int width)
        {
            int top = y;
            Rectangle card = new Rectangle(x, y, width, 64);
            bool hot = HubInput.In(card);
            // The hover animation value is scaled by 0.6, so even at full hover the card colour
            // only goes part of the way from Card to CardHover.
            HubKit.Box(sb, card, Color.Lerp(Theme.Card, Theme.CardHover, HubInput.Anim("pipe:on", hot) * 0.6f) * HubPrefs.Opacity);
            HubIcon.Item(ItemID.Wire).Draw(sb, new Rectangle(card.X + 12, card.Y + 16, 32, 32), Color.White);
            HubKit.Text(sb, "IxbeLia Pipe", card.X + 56, card.Y + 10, Color.White, 0.86f);
            // The checks run in order: off wins first, then any net mode other than multiplayer
            // client gets the join hint, and only a connected client tells Ready apart from still
            // connecting.
            string state = !PipeNet.Enabled ? "Off: nothing goes between IxbeLia players."
                : Main.netMode != NetmodeID.MultiplayerClient ? "On: it connects when you join a server."
                : PipeNet.Ready ? "On and connected to the IxbeLia players here." : "On: connecting...";
            HubKit.Text(sb, state, card.X + 56, card.Y + 36, PipeNet.Enabled ? Theme.On : Theme.Muted, 0.7f, width - 140);
            HubKit.Switch(sb, "pipe:on", new Rectangle(card.Right - 62, card.Y + 19, 46, 26), PipeNet.Enabled, hot);
            // The switch flips only while the mouse is over the card and Hover returns true. The
            // new value is saved at once, so it survives a restart.
            if (hot && HubInput.Hover("pipe:on", "Turns the pipe on or off"))
            {
                PipeNet.Enabled = !PipeNet.Enabled;
                ClientSettings.Save();
                HubInput.Sound(SoundID.MenuTick);
            }
            y += card.Height + 12;
            string[] lines = HubKit.Wrap("Off stops what only IxbeLia players share: games and invitations, the casino, IxbeLia chat and pictures sent through it, characters and schematics sent in chat, and the player list marks. The normal chat and the server are not touched.", width - 8, 0.7f);
            HubKit.RawText(sb, string.Join("\n", lines), x + 4, y, Theme.Muted, 0.7f);
            // Each wrapped line takes 18 px, plus 8 px below. The returned height is 64 + 12 +
            // lines × 18 + 8, so three lines give 138.
            y += lines.Length * 18 + 8;
            return y - top;
        }
    }
}
