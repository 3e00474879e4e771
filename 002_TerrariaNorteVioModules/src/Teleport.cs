/*
 * Moves the local player either to the mouse position in the world with the C hotkey or to another
 * player's position with the .tp command, zeroing velocity each time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using Terraria;

namespace Terraria_NorteVio.Modules
{
    internal class Teleport : Module
    {
        protected override string GetHelpText()
        {
            return $"Teleport:\nC: Teleport to cursor\n.tp Name: Teleports to player";
        }

        public override bool OnCommand(string cmd, string[] args)
        {
            if (cmd != ".tp") return false;
            if (args.Length < 1)
            {
                Utils.ChatMessage("Missing playername!");
                return true;
            }
            var plr = Utils.GetPlayerByName(args[0], true);
            if (plr == null)
            {
                Utils.ChatMessage("Player not found!");
                return true;
            }
            Main.LocalPlayer.position = plr.position;
            Main.LocalPlayer.velocity = Vector2.Zero; ;
            return true;
        }

        public override void OnInitialize()
        {
            // Fires with any modifier combination and repeats while the key is held.
            Hotkeys.Add(new Hotkey
            {
                Key = Keys.C,
                IgnoreAlt = true,
                IgnoreControl = true,
                IgnoreShift = true,
                InGameOnly = true,
                RepeatRate = 100,
                Action = () =>
                {
                    if (!Utils.InGame()) return;
                    var player = Main.player[Main.myPlayer];
                    player.position = Utils.GetMousePositionInWorld();
                    player.velocity = Vector2.Zero;
                    // Resets the fall start to the new height so a later fall is measured from the
                    // destination, not from the old spot.
                    player.fallStart = (int)(player.position.Y / 16f);
                }
            });
        }
    }
}
