/*
 * Keeps one NPC of a chosen type stuck to the local player in single player: ControlNpcCommand
 * sets the type, PossessNPC updates it each time it is called, and OnLocalPlayerDied plays its hit
 * effect. PossessNPC finds the first active NPC of that type, saves its AI style and size, then
 * each call moves it to the player's feet, copies the player's motion and facing, and stops it
 * despawning. ReleaseControlledNpc puts back the saved AI style and size when control ends.
 */
using System;
using System.Collections.Generic;
using IxbeLia.Core;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Gameplay
{
    /// <summary>
    /// .cnpc - single player only: one NPC of a chosen type is kept alongside you, mirroring
    /// your position and facing, and plays its death effect when you die.
    /// </summary>
    public static class NpcControl
    {
        /// <summary>
        /// ControlledNpcType is 0 when no NPC is controlled, and ControlledNpc is the instance
        /// currently found for that type.
        /// </summary>
        public static short ControlledNpcType;
        public static NPC ControlledNpc;

        /// <summary>
        /// The AI style and size the NPC had before it was taken, restored on release.
        /// </summary>
        private static int _controlledOldAiStyle;
        private static int _controlledOldWidth, _controlledOldHeight;

        /// <summary>
        /// Types in this set are updated in the early pass of PossessNPC and every other type in
        /// the late pass, so each type is updated once per pair of calls.
        /// </summary>
        private static readonly HashSet<int> _possessEarlyTypes = new HashSet<int>
        {
            7, 10, 13, 39, 87, 95, 98, 113, 114, 117, 134, 245, 391, 392, 395, 398, 402, 412, 416,
            454, 491, 510, 513, 594, 621
        };

        internal static void ControlNpcCommand(CommandContext command)
        {
            var args = command.Parts;
            if (Main.netMode != NetmodeID.SinglePlayer)
            {
                ClientChat.Error("This only works offline.");
                return;
            }

            if (args.Length <= 1)
            {
                ClientChat.Info($"Current controlled NPC type: {(ControlledNpcType == 0 ? "none" : NPCID.Search.GetName(ControlledNpcType))} (ID: {ControlledNpcType}). Use .cnpc 0 to stop.");
                return;
            }

            // The accepted range runs from -65 to NPCID.Count - 1, so negative ids are allowed as
            // well.
            if (!Combat.TryParseNpc(args[1], out int npc, out _) || npc <= -66 || npc >= NPCID.Count)
            {
                ClientChat.Error("Invalid NPC type.");
                return;
            }

            // Any NPC already controlled is released before the new type is set; type 0 only stops
            // control.
            ReleaseControlledNpc();
            ControlledNpcType = (short)npc;
            ClientChat.Info(npc == 0 ? "No longer controlling an NPC." : $"Controlled NPC type set to {NPCID.Search.GetName(npc)} (ID: {npc}). Spawn one (.spawnmob) and it will follow you.");
        }

        private static void ReleaseControlledNpc()
        {
            NPC npc = ControlledNpc;
            ControlledNpc = null;
            // An NPC that is gone or inactive is only forgotten, with nothing restored.
            if (npc == null || !npc.active) return;
            npc.aiStyle = _controlledOldAiStyle;
            // Only NPCs that collide with tiles were resized, so only they are restored, keeping
            // the bottom centre in place: a 20x42 NPC going back to 40x56 moves by X -10 and Y
            // -14.
            if (!npc.noTileCollide)
            {
                npc.position.X += npc.width / 2 - _controlledOldWidth / 2;
                npc.position.Y += npc.height - _controlledOldHeight;
                npc.width = _controlledOldWidth;
                npc.height = _controlledOldHeight;
            }
            npc.immune[Main.myPlayer] = 0;
            npc.shimmerTransparency = 0f;
        }

        public static void PossessNPC(bool early)
        {
            try
            {
                // Leaving single player or returning to the menu clears the type and the NPC
                // without restoring it.
                if (Main.netMode != NetmodeID.SinglePlayer || Main.gameMenu)
                {
                    if (ControlledNpcType != 0 || ControlledNpc != null) { ControlledNpc = null; ControlledNpcType = 0; }
                    return;
                }
                if (ControlledNpcType == 0)
                {
                    if (ControlledNpc != null) ReleaseControlledNpc();
                    return;
                }
                // Returns unless this call is the pass (early or late) that owns the controlled
                // type.
                if (_possessEarlyTypes.Contains(ControlledNpcType) != early) return;

                // only forget it once it is gone or has turned into another type
                if (ControlledNpc != null && (!ControlledNpc.active || ControlledNpc.netID != ControlledNpcType)) ControlledNpc = null;

                Player player = Main.LocalPlayer;
                NPC npc = ControlledNpc;
                if (npc == null)
                {
                    // The original state is recorded only when an NPC is newly found, so later
                    // calls can't overwrite it with changed values.
                    for (int i = 0; i < Main.maxNPCs; i++)
                    {
                        if (Main.npc[i].active && Main.npc[i].netID == ControlledNpcType)
                        {
                            npc = Main.npc[i];
                            _controlledOldAiStyle = npc.aiStyle;
                            _controlledOldWidth = npc.width;
                            _controlledOldHeight = npc.height;
                            break;
                        }
                    }
                }

                if (npc != null)
                {
                    npc.despawnEncouraged = false;
                    npc.CanBeReplacedByOtherNPCs = false;
                    // Each call resets the despawn timer and turns off despawning and replacement,
                    // so the NPC stays while it is controlled.
                    npc.timeLeft = 750;
                    // Hidden through shimmer transparency while the player is dead.
                    npc.shimmerTransparency = player.dead ? 1f : 0f;
                    // An NPC that collides with tiles takes the player's hitbox size so it fits
                    // wherever the player stands.
                    if (!npc.noTileCollide) { npc.width = player.width; npc.height = player.height; }
                    npc.immune[player.whoAmI] = 2;
                    npc.Bottom = player.Bottom;
                    // The position is rounded down to whole units after aligning the bottoms.
                    npc.position.X = (int)npc.position.X;
                    npc.position.Y = (int)npc.position.Y;
                    npc.gfxOffY = player.gfxOffY;
                    npc.velocity = player.velocity / 2f;
                    // Tile-colliding NPCs that are friendly, town-like or not using AI style 7 or
                    // 37 get AI style 0 and copy the player's facing; the rest keep their own AI.
                    if (!npc.noTileCollide && (npc.friendly || npc.townNPC || npc.isLikeATownNPC || (npc.aiStyle != 7 && npc.aiStyle != 37)))
                    {
                        npc.aiStyle = 0;
                        npc.direction = player.direction;
                        npc.spriteDirection = player.direction;
                    }
                    npc.netOffset *= 0f;
                }
                ControlledNpc = npc;
            }
            catch (Exception ex)
            {
                // Any error is logged and control is dropped completely.
                ClientLog.LogException(ex);
                ControlledNpc = null;
                ControlledNpcType = 0;
            }
        }

        public static void OnLocalPlayerDied(int hitDirection)
        {
            NPC npc = ControlledNpc;
            if (npc == null || Main.netMode != NetmodeID.SinglePlayer) return;
            try
            {
                // Life is set to 0 only for the HitEffect call so that it plays the death effect,
                // then restored so the NPC stays alive.
                int oldLife = npc.life;
                npc.life = 0;
                npc.HitEffect(hitDirection, 10.0);
                npc.life = oldLife;
            }
            catch (Exception ex)
            {
                ClientLog.LogException(ex);
            }
        }
    }
}
