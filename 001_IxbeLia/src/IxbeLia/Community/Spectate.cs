/*
 * Keeps one spectate target slot and drops it in UpdateSpectate once it stops being valid. While a
 * target is set, BeginSpectatedHud puts that player into the local slot and clears mouse input for
 * HUD drawing, and EndSpectatedHud must follow with the same HudSwap to put everything back.
 * TeleportToPlayer moves you onto another player's position.
 */
using IxbeLia.Movement;
using Terraria;
using Terraria.UI;

namespace IxbeLia.Community
{
    // Spectating other players, optionally with their inventory shown in your HUD.
    public static class Spectate
    {
        // Spectating "with inventory" draws the spectated player's items in the HUD
        // instead of yours, without changing Main.myPlayer.
        public static bool SpectatingPlayer;
        /// <summary>
        /// -1 means no target; the other methods treat values outside 0..254, or your own slot, as
        /// no target.
        /// </summary>
        public static int SpectatePlayerTarget = -1;
        public static bool ShowSpectatedInventory;

        public static bool IsSpectating
        {
            get
            {
                int index = SpectatePlayerTarget;
                if (Main.gameMenu || index < 0 || index >= 255)
                {
                    return false;
                }
                return index != Main.myPlayer && Main.player[index].active;
            }
        }

        public static bool IsInsideWorld(Terraria.Player p)
        {
            // True only when the player's whole hitbox, from top-left to bottom-right, lies within
            // the world bounds.
            return p.position.X >= Main.leftWorld && p.position.Y >= Main.topWorld && p.BottomRight.X <= Main.rightWorld && p.BottomRight.Y <= Main.bottomWorld;
        }

        internal static void UpdateSpectate()
        {
            if (SpectatePlayerTarget == -1)
            {
                ShowSpectatedInventory = false;
                return;
            }
            // The range checks come before Main.player is read, so a bad index never indexes the
            // array. Turning free camera on also ends spectating.
            if (FreeCamera.FreeCam || SpectatePlayerTarget < 0 || SpectatePlayerTarget >= 255 || SpectatePlayerTarget == Main.myPlayer || !Main.player[SpectatePlayerTarget].active || !IsInsideWorld(Main.player[SpectatePlayerTarget]))
            {
                SpectatePlayerTarget = -1;
                ShowSpectatedInventory = false;
            }
        }

        // Puts you where the player in slot index stands.
        public static void TeleportToPlayer(int index)
        {
            if (index < 0 || index >= 255 || index == Main.myPlayer || !Main.player[index].active)
            {
                return;
            }
            TeleportTools.TeleportTo(Main.player[index].position);
            Core.ClientChat.Info("Teleported to " + Main.player[index].name + ".");
        }

        public static void ToggleSpectate(int index, bool withInventory)
        {
            // Choosing the current target again, yourself or an out-of-range slot turns spectating
            // off; an inactive or out-of-world target leaves the current state as it is.
            if (SpectatePlayerTarget == index || index == Main.myPlayer || index < 0 || index >= 255)
            {
                SpectatePlayerTarget = -1;
                ShowSpectatedInventory = false;
                return;
            }
            Terraria.Player target = Main.player[index];
            if (!target.active || !IsInsideWorld(target))
            {
                return;
            }
            SpectatePlayerTarget = index;
            ShowSpectatedInventory = withInventory;
            // Both free-camera flags are cleared because UpdateSpectate would drop the target
            // again while FreeCam is on.
            FreeCamera.FreeCam = false;
            FreeCamera.FreeCam2 = false;
        }

        // The player whose inventory the HUD shows while spectating with inventory; null otherwise.
        public static Terraria.Player SpectatedHudOwner
        {
            get
            {
                if (!ShowSpectatedInventory || !IsSpectating)
                {
                    return null;
                }
                return Main.player[SpectatePlayerTarget];
            }
        }

        public struct HudSwap
        {
            public Terraria.Player Local;
            public Terraria.Player Target;
            public bool TargetMouseInterface;
            public int TargetChest;
            public bool MouseLeft;
            public bool MouseLeftRelease;
            public bool MouseRight;
            public bool MouseRightRelease;
        }

        // Puts the spectated player into the local player's slot for HUD drawing and clears
        // mouse input so clicks do not act on their inventory.
        public static bool BeginSpectatedHud(out HudSwap swap)
        {
            swap = default(HudSwap);
            Terraria.Player owner = SpectatedHudOwner;
            if (owner == null)
            {
                return false;
            }
            swap.Local = Main.player[Main.myPlayer];
            swap.Target = owner;
            swap.TargetMouseInterface = owner.mouseInterface;
            swap.TargetChest = owner.chest;
            // The target's open chest and mouseInterface are cleared only for the swap;
            // EndSpectatedHud restores both from swap.
            owner.chest = -1;
            swap.MouseLeft = Main.mouseLeft;
            swap.MouseLeftRelease = Main.mouseLeftRelease;
            swap.MouseRight = Main.mouseRight;
            swap.MouseRightRelease = Main.mouseRightRelease;
            owner.mouseInterface = false;
            Main.mouseLeft = false;
            Main.mouseLeftRelease = false;
            Main.mouseRight = false;
            Main.mouseRightRelease = false;
            // Main.myPlayer is unchanged, so anything that reads the local slot during HUD drawing
            // gets the spectated player.
            Main.player[Main.myPlayer] = owner;
            return true;
        }

        public static void EndSpectatedHud(ref HudSwap swap)
        {
            // Local is null when Begin returned false or End already ran, which makes an extra
            // call a no-op.
            if (swap.Local == null)
            {
                return;
            }
            Main.player[Main.myPlayer] = swap.Local;
            // If the swapped-in HUD claimed the mouse, that claim is carried onto the local player
            // before the target's own flag is restored.
            if (swap.Target.mouseInterface)
            {
                swap.Local.mouseInterface = true;
            }
            swap.Target.mouseInterface = swap.TargetMouseInterface;
            swap.Target.chest = swap.TargetChest;
            Main.mouseLeft = swap.MouseLeft;
            Main.mouseLeftRelease = swap.MouseLeftRelease;
            Main.mouseRight = swap.MouseRight;
            Main.mouseRightRelease = swap.MouseRightRelease;
            // Share the hovered item in chat once the local player is back in place.
            if (Main.cursorOverride == 2 && Main.HoverItem != null && !Main.HoverItem.IsAir)
            {
                ItemSlot.LeftClickShareInChat(Main.HoverItem);
            }
            swap.Local = null;
        }
    }
}
