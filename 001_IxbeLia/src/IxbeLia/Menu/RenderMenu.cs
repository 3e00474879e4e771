/*
 * Builds the settings controls for the render and client category, one per name in Entries, and
 * supplies their help text. Create switches on the entry name and returns a toggle, slider or
 * button wired to a getter that reads the current setting and a handler that changes it. Sliders
 * convert between a 0-to-1 knob fraction and the stored value in both directions, so each getter
 * and setter pair has to stay inverse. Tooltip switches on the same strings, so an entry, its
 * control and its help text are tied together only by exact string equality.
 */
using System;
using System.Collections.Generic;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Terraria.ID;
using Terraria.Audio;
using Terraria.UI;

namespace IxbeLia.Menu
{
    /// <summary>
    /// The render and client settings category: one control per entry.
    /// </summary>
    public static class RenderMenu
    {
        /// <summary>
        /// These strings are the keys that Create and Tooltip switch on. C# string switches match
        /// exactly and are case-sensitive, so renaming an entry here without changing both switches
        /// makes Create return an empty element and Tooltip return null for it.
        /// </summary>
        internal static readonly List<string> Entries = new List<string>
        {
            "Fullbright",
            "Global Brightness",
            "Extended Zoom Out",
            "Minimum Zoom",
            "Free Camera",
            "Free Camera Speed",
            "Force Spelunker",
            "Force Hunter",
            "Force Dangersense",
            "Force Biome Sight",
            "Always Render Invisible Tiles/Walls",
            "Render Other Player's Wire Kites",
            "Player Hitboxes",
            "NPC Hitboxes",
            "Projectile Hitboxes",
            "Item Hitboxes",
            "Hitbox Style",
            "Use CRT Shader",
            "Use GameBoy Shader",
            "Disable Blood Moon Shader",
            "Disable Moon Lord Shader",
            "Invisible Enemies",
            "Use Windows Cursor",
            "Client Menu Button",
            "My Character Button",
            "Enhanced Chat Box",
            "Keep Chat Between Worlds",
            "Anti-Chat Spam",
            "Keep SSC Character (One-Way)",
            "Two-Way SSC Sync",
            "Mute Game Sound",
            "Dust Level",
            "Particle Limiter",
            "Anti-Lag - Projectile Spam Blocking",
            "Anti-Lag - Sound Spam Blocking",
            "Anti-Lag - Particle Spam Blocking",
            "Anti-Lag - Low FPS Measures",
            "Disable All"
        };

        /// <summary>
        /// The cheat name is captured by the click and label lambdas below, so each control keeps
        /// its own name after Create returns. For toggles, the sound is chosen after the state
        /// flips, so MenuOpen plays when a feature turns on and MenuClose plays when it turns off.
        /// </summary>
        internal static UIElement Create(string cheat, Color color)
        {
            switch (cheat)
            {
                case "Fullbright":
                    // Toggle flips Fullbright itself. The sound line reads Enabled afterwards, so
                    // it always reflects the new state.
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.FullbrightLighting.Enabled, evt =>
                    {
                        IxbeLia.Rendering.FullbrightLighting.Toggle();
                        SoundEngine.PlaySound(IxbeLia.Rendering.FullbrightLighting.Enabled ? SoundID.MenuOpen : SoundID.MenuClose);
                    });

                // The label shows Level as a rounded percentage. The setter snaps the knob to
                // whole percents, so f = 0.456 gives Math.Round(45.6) = 46, which is stored as
                // 0.46.
                case "Global Brightness":
                    return MenuControls.MakeSlider(cheat, color, () => "Global Brightness: " + Math.Round(IxbeLia.Rendering.FullbrightLighting.Level * 100f) + "%",
                        () => IxbeLia.Rendering.FullbrightLighting.Level, f => IxbeLia.Rendering.FullbrightLighting.Set((float)Math.Round(f * 100f) / 100f, false), 6941);

                // Zoom offers no toggle method here, so the handler passes the negation of the
                // current state to SetEnabled.
                case "Extended Zoom Out":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.Zoom.Enabled, evt =>
                    {
                        IxbeLia.Rendering.Zoom.SetEnabled(!IxbeLia.Rendering.Zoom.Enabled);
                        SoundEngine.PlaySound(IxbeLia.Rendering.Zoom.Enabled ? SoundID.MenuOpen : SoundID.MenuClose);
                    });

                // The getter and setter invert each other. With LowestZoom at 0.1, a MinZoom of
                // 0.55 reads as (0.55 - 0.1) / 0.9 = 0.5, and a knob at 0.5 writes back 0.1 + 0.5
                // * 0.9 = 0.55, rounded to two decimals.
                case "Minimum Zoom":
                    // The slider runs from the lowest zoom (10%) at its left to 100% at its right.
                    return MenuControls.MakeSlider(cheat, color, () => "Minimum Zoom: " + Math.Round(IxbeLia.Rendering.Zoom.MinZoom * 100f) + "%",
                        () => (IxbeLia.Rendering.Zoom.MinZoom - IxbeLia.Rendering.Zoom.LowestZoom) / (1f - IxbeLia.Rendering.Zoom.LowestZoom),
                        f => IxbeLia.Rendering.Zoom.MinZoom = (float)Math.Round(IxbeLia.Rendering.Zoom.LowestZoom + f * (1f - IxbeLia.Rendering.Zoom.LowestZoom), 2), 6942);

                case "Free Camera":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Movement.FreeCamera.FreeCam, evt =>
                    {
                        IxbeLia.Movement.FreeCamera.Toggle();
                        SoundEngine.PlaySound(IxbeLia.Movement.FreeCamera.FreeCam ? SoundID.MenuOpen : SoundID.MenuClose);
                    });

                // The knob covers speeds from 0 to 200, but the clamp keeps the stored speed at 1
                // or more. At the far left, f = 0 rounds to 0 and is raised to 1, so the camera
                // cannot be set motionless. At f = 0.333, the speed becomes 67.
                case "Free Camera Speed":
                    return MenuControls.MakeSlider(cheat, color, () => "Free Camera Speed: " + IxbeLia.Movement.FreeCamera.Speed,
                        () => IxbeLia.Movement.FreeCamera.Speed / 200f, f => IxbeLia.Movement.FreeCamera.Speed = Utils.Clamp((int)Math.Round(f * 200f), 1, 200), 6943);

                case "Force Spelunker":
                    // OnToggleClicked takes the setting by ref. The language accepts that only for
                    // a field, so ForceSpelunker and the other settings passed this way must stay
                    // fields. Turning one into a property would stop this code compiling.
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.WorldView.ForceSpelunker, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Rendering.WorldView.ForceSpelunker));

                case "Force Hunter":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.WorldView.ForceHunter, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Rendering.WorldView.ForceHunter));

                case "Force Dangersense":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.WorldView.ForceDangersense, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Rendering.WorldView.ForceDangersense));

                case "Force Biome Sight":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.WorldView.ForceBiomeSight, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Rendering.WorldView.ForceBiomeSight));

                case "Always Render Invisible Tiles/Walls":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.WorldView.RenderInvisibleTiles, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Rendering.WorldView.RenderInvisibleTiles));

                case "Render Other Player's Wire Kites":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.WorldView.RenderOtherWireKites, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Rendering.WorldView.RenderOtherWireKites));

                case "Player Hitboxes":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.Hitboxes.PlayerHitboxes, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Rendering.Hitboxes.PlayerHitboxes));

                case "NPC Hitboxes":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.Hitboxes.NpcHitboxes, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Rendering.Hitboxes.NpcHitboxes));

                case "Projectile Hitboxes":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.Hitboxes.ProjectileHitboxes, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Rendering.Hitboxes.ProjectileHitboxes));

                case "Item Hitboxes":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.Hitboxes.ItemHitboxes, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Rendering.Hitboxes.ItemHitboxes));

                // The label clamps the stored index to 0..2 before using it to index HitboxStyles,
                // so an out-of-range value still shows a style instead of throwing. The first
                // callback steps forward, and the second passes back = true to step in reverse.
                case "Hitbox Style":
                    return MenuControls.MakeButton(cheat, color, () => "Hitbox Style: " + HitboxStyles[Utils.Clamp(IxbeLia.Rendering.Hitboxes.HitBoxesTexture, 0, 2)],
                        () => StepHitboxStyle(false), () => StepHitboxStyle(true));

                case "Invisible Enemies":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.WorldView.InvisibleEnemies, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Rendering.WorldView.InvisibleEnemies));

                // The button is toggled by passing the negation of its current state together with
                // the key "client". The sound then reads the updated ClientMenu value.
                case "Client Menu Button":
                    return MenuControls.MakeToggle(cheat, color, () => HudButtons.ClientMenu, evt =>
                    {
                        HudButtons.SetEnabled("client", !HudButtons.ClientMenu);
                        SoundEngine.PlaySound(HudButtons.ClientMenu ? SoundID.MenuOpen : SoundID.MenuClose);
                    });

                case "My Character Button":
                    return MenuControls.MakeToggle(cheat, color, () => HudButtons.MyCharacter, evt =>
                    {
                        HudButtons.SetEnabled("character", !HudButtons.MyCharacter);
                        SoundEngine.PlaySound(HudButtons.MyCharacter ? SoundID.MenuOpen : SoundID.MenuClose);
                    });

                case "Anti-Chat Spam":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Community.ChatTools.AntiChatSpam, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Community.ChatTools.AntiChatSpam));

                // Unlike the plain toggles, both SSC buttons write the settings out through
                // ClientSettings.Save right after the flip. The label is rebuilt from the flag
                // each time, so it shows On or Off to match.
                case "Keep SSC Character (One-Way)":
                    return MenuControls.MakeButton(cheat, color, () => cheat + ": " + (IxbeLia.Networking.SscSync.Enabled ? "On" : "Off"), () =>
                    {
                        IxbeLia.Networking.SscSync.Enabled = !IxbeLia.Networking.SscSync.Enabled;
                        ClientSettings.Save();
                        SoundEngine.PlaySound(IxbeLia.Networking.SscSync.Enabled ? SoundID.MenuOpen : SoundID.MenuClose);
                    });

                case "Two-Way SSC Sync":
                    return MenuControls.MakeButton(cheat, color, () => cheat + ": " + (IxbeLia.Networking.SscSync.TwoWay ? "On" : "Off"), () =>
                    {
                        IxbeLia.Networking.SscSync.TwoWay = !IxbeLia.Networking.SscSync.TwoWay;
                        ClientSettings.Save();
                        SoundEngine.PlaySound(IxbeLia.Networking.SscSync.TwoWay ? SoundID.MenuOpen : SoundID.MenuClose);
                    });

                // When the limiter is off, the getter reports 0 so the knob sits at the far left.
                // ParticleLimit is left untouched then, and it keeps its old value for when the
                // limiter is turned back on.
                case "Particle Limiter":
                    // The far left turns the limiter off; anywhere else sets the most dust at once, 50 to 6000.
                    return MenuControls.MakeSlider(cheat, color, () => "Particle Limiter: " + (IxbeLia.Rendering.AntiLag.ParticleLimiter ? IxbeLia.Rendering.AntiLag.ParticleLimit.ToString() : "Off"),
                        () => IxbeLia.Rendering.AntiLag.ParticleLimiter ? IxbeLia.Rendering.AntiLag.ParticleLimit / 6000f : 0f, f =>
                        {
                            // The limiter turns on once f * 6000 reaches 50, that is, at f of
                            // about 0.0083. The limit snaps to steps of 50 (6000 / 120): f = 0.5
                            // gives 60 * 50 = 3000, and f = 0.009 gives Math.Round(1.08) = 1, or
                            // 50. An f of 0.004 gives 24, which is under 50, so the limiter goes
                            // off.
                            IxbeLia.Rendering.AntiLag.ParticleLimiter = f * 6000f >= 50f;
                            if (IxbeLia.Rendering.AntiLag.ParticleLimiter)
                                IxbeLia.Rendering.AntiLag.ParticleLimit = Utils.Clamp((int)Math.Round(f * 120f) * 50, 50, 6000);
                        }, 6944);

                case "Anti-Lag - Projectile Spam Blocking":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.AntiLag.AntiLagProjectiles, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Rendering.AntiLag.AntiLagProjectiles));

                case "Anti-Lag - Sound Spam Blocking":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.AntiLag.AntiLagSounds, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Rendering.AntiLag.AntiLagSounds));

                case "Anti-Lag - Particle Spam Blocking":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.AntiLag.AntiLagParticles, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Rendering.AntiLag.AntiLagParticles));

                case "Anti-Lag - Low FPS Measures":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.AntiLag.AntiLagFps, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Rendering.AntiLag.AntiLagFps));

                case "Use CRT Shader":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.WorldView.UseCrt, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Rendering.WorldView.UseCrt));

                case "Use GameBoy Shader":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.WorldView.UseGameBoy, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Rendering.WorldView.UseGameBoy));

                case "Disable Blood Moon Shader":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.WorldView.NoBloodMoonShader, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Rendering.WorldView.NoBloodMoonShader));

                case "Disable Moon Lord Shader":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.WorldView.NoMoonLordShader, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Rendering.WorldView.NoMoonLordShader));

                // DustLevel is stored as a whole percent from 0 to 100. The getter divides it by
                // 100 so the knob position matches.
                case "Dust Level":
                    return MenuControls.MakeSlider(cheat, color, () => "Dust Level: " + IxbeLia.Rendering.AntiLag.DustLevel + "%", () => IxbeLia.Rendering.AntiLag.DustLevel / 100f, f =>
                    {
                        // Holding LeftShift snaps the value to tens. For example, f = 0.47 gives
                        // 47 normally, and with Shift gives Math.Round(4.7) * 10 = 50. Math.Round
                        // rounds midpoints to even by default, so f = 0.45 with Shift gives
                        // Math.Round(4.5) = 4, which is 40 and not 50.
                        float round = Main.keyState.IsKeyDown(Keys.LeftShift) ? 10f : 1f;
                        IxbeLia.Rendering.AntiLag.DustLevel = Utils.Clamp((int)(Math.Round(f * 100 / round) * round), 0, 100);
                    }, 6940);

                case "Use Windows Cursor":
                    return MenuControls.MakeToggle(cheat, color, () => InputState.NativeCursor, evt => MenuControls.OnToggleClicked(evt, cheat, ref InputState.NativeCursor));

                case "Enhanced Chat Box":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Community.ChatTools.EnhancedChat, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Community.ChatTools.EnhancedChat));

                case "Mute Game Sound":
                    // Only MuteAll.Toggle is called here, and no menu sound is played, unlike the
                    // other toggles.
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Music.MuteAll.Muted, evt => IxbeLia.Music.MuteAll.Toggle());

                case "Keep Chat Between Worlds":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Community.ChatTools.KeepChat, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Community.ChatTools.KeepChat));

                // The label is just the entry name. The close sound plays before DisableAll runs.
                case "Disable All":
                    return MenuControls.MakeButton(cheat, color, () => cheat, () =>
                    {
                        SoundEngine.PlaySound(SoundID.MenuClose);
                        DisableAll();
                    });

                default:
                    // Unknown entry: an empty element keeps the layout intact instead of crashing the
                    // menu update loop.
                    return new UIElement();
            }
        }

        /// <summary>The hitbox styles by <see cref="IxbeLia.Rendering.Hitboxes.HitBoxesTexture"/>.</summary>
        private static readonly string[] HitboxStyles = { "Border", "Border + Fill", "Fill" };

        /// <summary>
        /// back = false moves to the next style and true to the previous one, within 0..2. Each
        /// step is saved at once, so the chosen style persists without a separate save.
        /// </summary>
        private static void StepHitboxStyle(bool back)
        {
            // Cycle receives the same 0..2 range that the label clamp and HitboxStyles use. Adding
            // a style means changing the array, this range and the clamp in Create together.
            IxbeLia.Rendering.Hitboxes.HitBoxesTexture = MenuControls.Cycle(IxbeLia.Rendering.Hitboxes.HitBoxesTexture, 0, 2, back);
            ClientSettings.Save();
            SoundEngine.PlaySound(SoundID.MenuTick);
        }

        /// <summary>Turns the client features off.</summary>
        internal static void DisableAll()
        {
            // Only brightness, the native cursor and chat keeping are reset directly here, and the
            // rest is delegated to WorldView.DisableAll. Zoom, free camera, hitboxes, anti-lag,
            // SSC and the HUD buttons are not written by this method itself. Brightness is set to
            // 0, with true as the second argument, whereas the Global Brightness slider passes
            // false.
            IxbeLia.Rendering.FullbrightLighting.Set(0f, true);
            InputState.NativeCursor = false;
            IxbeLia.Community.ChatTools.KeepChat = false;
            IxbeLia.Rendering.WorldView.DisableAll();
        }

        /// <summary>
        /// Help text is matched by the same exact names as Create. A name with no case here,
        /// including "Disable All", gets null. The parenthesised dot words in the texts name chat
        /// commands for the same settings.
        /// </summary>
        internal static string Tooltip(string name)
        {
            switch (name)
            {
                case "Fullbright": return "Lights up the whole world (.fb).";
                case "Global Brightness": return "The least light any block can have (.fb 0-100).\n100% lights every block fully.";
                case "Extended Zoom Out": return "Lets you zoom out below 100%, down to the Minimum Zoom (.zoom).\nVery low zoom costs FPS.";
                case "Minimum Zoom": return "How far Extended Zoom Out lets you zoom out.";
                case "Free Camera": return "The camera leaves you and moves with W, A, S and D (.freecam).\nHold Shift to go faster, Ctrl to go slower.";
                case "Free Camera Speed": return "How fast the free camera moves, in pixels per update.";
                case "Force Spelunker": return "Ores and treasure glow, as with a Spelunker Potion.";
                case "Force Hunter": return "Enemies are outlined, as with a Hunter Potion.";
                case "Force Dangersense": return "Traps glow, as with a Dangersense Potion.";
                case "Force Biome Sight": return "Evil and hallowed blocks glow, as with a Biome Sight Potion.";
                case "Always Render Invisible Tiles/Walls": return "Echo blocks, echo walls and echo-coated blocks are always visible.";
                case "Render Other Player's Wire Kites": return "Shows the wires other players hold with the Grand Design.";
                case "Player Hitboxes": return "Draws the hitbox of every player.";
                case "NPC Hitboxes": return "Draws the hitbox of every NPC (green: friendly, orange: harmless, dark red: invulnerable).";
                case "Projectile Hitboxes": return "Draws the hitbox of every projectile (green: yours, red: hostile).";
                case "Item Hitboxes": return "Draws the hitbox of every dropped item.";
                case "Hitbox Style": return "Border, border with a faint fill, or fill only. Right click goes back.";
                case "Invisible Enemies": return "Enemies are not drawn. Bosses, town NPCs and critters still are.";
                case "Client Menu Button": return "The tree next to your hearts that opens and closes this panel (.hud menu).\nHold it and drag to move it.";
                case "My Character Button": return "Your head next to your hearts, which opens My Character (.hud character).\nHold it and drag to move it.";
                case "Anti-Chat Spam": return "Hides repeated spam messages in the chat (.antichatspam).";
                case "Keep SSC Character (One-Way)": return "On servers with server-side characters, your local character follows the server's one (.ssc).\nYour old file is backed up in Players/SSC Backups.";
                case "Two-Way SSC Sync": return "Whichever side changed last wins: if you played your character elsewhere since, it goes to the server (.ssc twoway).\nSet it before joining.";
                case "Particle Limiter": return "How many dust particles can exist at once (.particlelimit).\nAll the way left turns it off.";
                case "Anti-Lag - Projectile Spam Blocking": return "Blocks the projectiles of players who spam them.";
                case "Anti-Lag - Sound Spam Blocking": return "Blocks the sounds of players who spam instruments and sounds.";
                case "Anti-Lag - Particle Spam Blocking": return "Blocks the particles of players who spam them.";
                case "Anti-Lag - Low FPS Measures": return "When the FPS drops, clears projectiles, dust and gore.";
                case "Use Windows Cursor": return "Uses the Windows mouse cursor instead of the Terraria cursor.";
                case "Enhanced Chat Box": return "Multi-line chat: Shift+Enter for a new line, the box grows up to 3 lines and then scrolls.\nClick to move the cursor, drag or Shift+arrows to select, Ctrl+A/C/X/V/Z, Ctrl+arrows jump words.";
                case "Mute Game Sound": return "Turns music, sound and ambient volume off, and back to the volumes you had (.mute).";
                case "Keep Chat Between Worlds": return "Keeps the chat history when you leave a world or server (.keepchat).";
                case "Use CRT Shader": return "Use the unused CRT Shader.";
                case "Use GameBoy Shader": return "Use the unused GameBoy Shader.\nMay not be visually pleasing - please disable if your eyes hurt.";
                case "Disable Blood Moon Shader": return "Disables the shader during a Blood Moon.";
                case "Disable Moon Lord Shader": return "Disables the annoying shader when Moon Lord is alive.";
                case "Dust Level": return "How much dust should be created overall.\n100% is normal, 0% disables dust.\nHold LeftShift to adjust this by 10%.";
                default: return null;
            }
        }
    }
}
