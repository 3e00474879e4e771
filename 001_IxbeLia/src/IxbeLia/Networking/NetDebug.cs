using System;
using System.Collections.Generic;
using IxbeLia.Core;
using IxbeLia.Languages;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.GameInput;
using Terraria.Net.Sockets;

namespace IxbeLia.Networking
{
    public static class NetDebug
    {
        [Setting("DisplayNetText", Remembered = true)]
        public static bool ShowNetplayText;

        const float LifeBarSpace = 400f;
        
        private static readonly Color _netplayRed = new Color(255, 10, 10);
        public static void DrawNetplayText(SpriteBatch spriteBatch)
        {
            if (Main.gameMenu) return;
            float y = 40f;
            float fromCenterX = Main.screenWidth / 2f;

            DrawPeekText(spriteBatch, fromCenterX);

            if (ShowNetplayText && Main.netMode == 1 && Netplay.Connection.IsActive)
            {
                string text = "TimeOutTimer: " + Netplay.Connection.TimeOutTimer;
                if (Netplay.Connection.TimeOutTimer > 600)
                    text += " - Server Unresponsive";
                Utils.DrawBorderString(spriteBatch, L10n.T(text), new Vector2(fromCenterX, y), Netplay.Connection.TimeOutTimer > 600 ? _netplayRed : Color.White, 1f, 0.5f, 0.5f);
                y += 20f;
            }

            if (ShowNetplayText && Main.netMode != 0)
            {
                string text = "Server Type: " + (ServerDetection.OnTshockServer ? "TShock" : (Main.netMode == 2 ? "Local Server (Hosting)" : "Vanilla"));
                if (ServerDetection.OnTshockServer && Main.ServerSideCharacter)
                    text += " | Using Server Side Characters (SSC)";
                Utils.DrawBorderString(spriteBatch, L10n.T(text), new Vector2(fromCenterX, y), Color.White, 1f, 0.5f, 0.5f);
                y += 20f;
            }

            if (WorldTools.MapReveal.IsRevealing && Main.netMode == 1) //Show this to all players
            {
                Utils.DrawBorderString(spriteBatch, L10n.T("Sections Remaining: " + WorldTools.MapReveal.CountUnloadedSections()), new Vector2(fromCenterX, y), Color.White, 1f, 0.5f, 0.5f);
                y += 20f;
            }

            int queuedForBrush = IxbeLia.Building.BrushOperations.TilesToBrush.Count;
            if (queuedForBrush > 0 && Main.netMode != 0)
            {
                Utils.DrawBorderString(spriteBatch, L10n.T("Brush Packets in Queue: " + queuedForBrush), new Vector2(fromCenterX, y), PacketPacing.QueuedPackets >= 1500 ? Color.Red : Color.White, 1f, 0.5f, 0.5f);
            }

            if (Movement.FreeCamera.FreeCam)
            {
                Utils.DrawBorderStringBig(spriteBatch, L10n.T("Free Camera"), new Vector2(fromCenterX, 120f), Color.White, 1f, 0.5f, 0.5f);
            }
            else if (Community.Spectate.IsSpectating)
            {
                string spectateTargetName = Main.player[Community.Spectate.SpectatePlayerTarget].name;
                Utils.DrawBorderStringBig(spriteBatch, L10n.T("Spectating " + (spectateTargetName.Length < 60 ? spectateTargetName : "Player Index " + Community.Spectate.SpectatePlayerTarget)), new Vector2(fromCenterX, 120f), Color.White, 1f, 0.5f, 0.5f);
            }

            if (WorldTools.MapTools.WorldDownload && Main.netMode == 1 && !string.IsNullOrEmpty(Main.statusText))
            {
                Utils.DrawBorderStringBig(spriteBatch, L10n.T(Main.statusText), new Vector2(fromCenterX, 180f), Color.White, 1f, 0.5f, 0.5f);
            }
        }

        static float HotbarRight()
        {
            float x = 20f;
            for (int slot = 0; slot < Main.hotbarScale.Length; slot++)
                x += (int)(Utils.Width(TextureAssets.InventoryBack) * Main.hotbarScale[slot]) + 4;
            return x;
        }

        static void DrawPeekText(SpriteBatch spriteBatch, float centerX)
        {
            if (!PeekJoin.Active) return;
            string status = "Peeking, not spawned on the server | Packets kept: " + PeekJoin.DroppedPackets +
                " | Map: " + PeekMap.LoadedSections + "/" + PeekMap.TotalSections + " sections";
            if (PeekMap.AreasLeft > 0)
                status += ", " + PeekMap.AreasLeft + " areas left";
            status = L10n.T(status);
            float left = HotbarRight() + 12f, right = Main.screenWidth - LifeBarSpace;
            float widest = Math.Max(FontAssets.MouseText.Value.MeasureString(status).X,
                FontAssets.MouseText.Value.MeasureString(PeekMap.Commands).X);
            float scale = Math.Min(0.8f, (right - left) / widest);
            Vector2 position = new Vector2((left + right) / 2f, 28f);
            Color color = new Color(120, 190, 255);
            Utils.DrawBorderString(spriteBatch, status, position, color, scale, 0.5f, 0.5f);
            Utils.DrawBorderString(spriteBatch, PeekMap.Commands,
                position + new Vector2(0f, 20f * scale + 2f), color, scale, 0.5f, 0.5f);
        }

        internal static void NetplayCommand(CommandContext command)
        {
            ShowNetplayText = !ShowNetplayText;
            ClientChat.Info("Netplay text " + (ShowNetplayText ? "en" : "dis") + "abled.");
        }
        
        [Setting("RandomUuid", Remembered = true)]
        public static bool RandomUUID;

        internal static readonly Dictionary<int, string> PlayerPacketNames = new Dictionary<int, string>
        {
            { 5, "SyncEquipment" }, { 12, "PlayerSpawn" }, { 13, "PlayerControls" }, { 16, "PlayerLifeMana" }, { 35, "PlayerHeal" },
            { 36, "SyncPlayerZone" }, { 40, "SyncTalkNPC" }, { 41, "ShotAnimationAndSound" }, { 42, "PlayerMana" }, { 43, "PlayerHealMana" },
            { 45, "PlayerTeamUpdate" }, { 50, "PlayerBuffs" }, { 55, "AddPlayerBuff" }, { 58, "InstrumentSound" }, { 62, "PlayerDodge" },
            { 66, "PlayerHealOther" }, { 117, "PlayerHurtV2" }, { 118, "PlayerDeathV2" }
        };
    }
}
