/*
 * Lists every active player slot as a row with head, name, life and mana, plus View, Teleport and
 * Spectate buttons. While HubPlayerView has a target, the list is replaced by a back button and
 * that view. Spectate and HubPlayerView hold the state, so clicks here only call into them. Like
 * the other pages, it returns the height used.
 */
using System;
using System.Linq;
using IxbeLia.Community;
using IxbeLia.Languages;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Hub
{
    /// <summary>
    /// The Players page: everyone in the world, with their head, team and life, and buttons to look at
    /// them, go to them or watch them. Looking at one opens the player view on this page.
    /// </summary>
    internal static class HubPlayers
    {
        private static HubTheme Theme => HubTheme.Current;

        public static int Draw(SpriteBatch sb, int x, int y, int width)
        {
            int top = y;
            // A target of 0 or more means a player view is open, so it takes over the page.
            if (HubPlayerView.Target >= 0)
            {
                if (HubKit.Button(sb, "players:back", new Rectangle(x, y, 120, 30), "All players", Theme.Card, null, true, HubIcon.Item(ItemID.Binoculars)))
                {
                    HubPlayerView.Close();
                    // On the frame the view closes, only the 40 px back-button row counts as drawn
                    // height.
                    return 40;
                }
                y += 40;
                // y is already 40 past top here, so the result is 40 plus the view's own height.
                return y + HubPlayerView.Draw(sb, x, y, width) - top;
            }
            if (Main.gameMenu)
                return ClientHub.EmptyNote(sb, x, y, width, HubIcon.Item(ItemID.Binoculars), "No world", "Join a world to see its players.");
            // Slots that are null or inactive are skipped. The count shown and the rows drawn come
            // from the same list.
            var players = Enumerable.Range(0, Main.maxPlayers).Where(i => Main.player[i] != null && Main.player[i].active).ToList();
            HubKit.Text(sb, L10n.F("{0} players here", players.Count), x, y, Theme.Muted, 0.74f);
            y += 26;
            foreach (int i in players)
            {
                Player p = Main.player[i];
                Rectangle row = new Rectangle(x, y, width, 50);
                HubKit.Box(sb, row, Theme.Card * HubPrefs.Opacity);
                // Rows out of view still advance y but draw no content or buttons, so they cannot
                // be clicked.
                if (HubInput.Visible(row))
                {
                    HubKit.Head(sb, p, new Vector2(row.X + 26, row.Y + 25), 1f);
                    // Name and stats are limited to width - 420, which leaves room for the three
                    // buttons starting at Right - 330.
                    HubKit.RawText(sb, p.name + (i == Main.myPlayer ? "  " + L10n.T("(you)") : ""), row.X + 52, row.Y + 7, p.team > 0 ? Main.teamColor[p.team] : Color.White, 0.82f, width - 420);
                    HubKit.Text(sb, L10n.F("{0}/{1} life  ·  {2}/{3} mana", p.statLife, p.statLifeMax2, p.statMana, p.statManaMax2), row.X + 52, row.Y + 28, Theme.Muted, 0.64f, width - 420);
                    string id = "players:" + i;
                    if (HubKit.Button(sb, id + ":view", new Rectangle(row.Right - 330, row.Y + 10, 100, 30), "View", Theme.Slot, "Their look, items, buffs and storages"))
                        HubPlayerView.Open(i);
                    // Teleport and Spectate are disabled on your own row.
                    if (HubKit.Button(sb, id + ":tp", new Rectangle(row.Right - 222, row.Y + 10, 100, 30), "Teleport", Theme.Card, "Go to them", i != Main.myPlayer))
                        Spectate.TeleportToPlayer(i);
                    bool watching = Spectate.SpectatePlayerTarget == i;
                    // The same button stops watching when this player is already the spectate
                    // target.
                    if (HubKit.Button(sb, id + ":watch", new Rectangle(row.Right - 114, row.Y + 10, 106, 30), watching ? "Stop" : "Spectate", watching ? Theme.Danger * 0.7f : Theme.Card, "Follow them with the camera", i != Main.myPlayer))
                        Spectate.ToggleSpectate(i, false);
                }
                // The row pitch of 56 is a 50 px row plus a 6 px gap.
                y += 56;
            }
            return y - top;
        }
    }
}
