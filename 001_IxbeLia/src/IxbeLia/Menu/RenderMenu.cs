using System;
using System.Collections.Generic;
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
        /// Each entry must match a case label in Create and in Tooltip character for character; a
        /// misspelled entry gets an empty element and no tooltip.
        /// </summary>
        internal static readonly List<string> Entries = new List<string>
        {
            "Use CRT Shader",
            "Use GameBoy Shader",
            "Disable Blood Moon Shader",
            "Disable Moon Lord Shader",
            "Use Windows Cursor",
            "Enhanced Chat Box",
            "Keep Chat Between Worlds",
            "Mute Game Sound",
            "Dust Level",
            "Disable All"
        };

        /// <summary>
        /// The entry name is both the label passed to the control and the key chosen here, and the
        /// handlers below capture it.
        /// </summary>
        internal static UIElement Create(string cheat, Color color)
        {
            switch (cheat)
            {
                case "Use CRT Shader":
                    // The toggle writes through a ref to the static field and the getter lambda
                    // rereads it, so a change made elsewhere shows on the next draw.
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.WorldView.UseCrt, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Rendering.WorldView.UseCrt));

                case "Use GameBoy Shader":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.WorldView.UseGameBoy, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Rendering.WorldView.UseGameBoy));

                case "Disable Blood Moon Shader":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.WorldView.NoBloodMoonShader, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Rendering.WorldView.NoBloodMoonShader));

                case "Disable Moon Lord Shader":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Rendering.WorldView.NoMoonLordShader, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Rendering.WorldView.NoMoonLordShader));

                case "Dust Level":
                    return MenuControls.MakeSlider(cheat, color, () => "Dust Level: " + IxbeLia.Rendering.AntiLag.DustLevel + "%", () => IxbeLia.Rendering.AntiLag.DustLevel / 100f, f =>
                    {
                        // Holding LeftShift snaps to steps of 10: a slider at 0.437 gives 43.7 /
                        // 10 = 4.37, which rounds to 4 and stores 40; without Shift it stores 44.
                        float round = Main.keyState.IsKeyDown(Keys.LeftShift) ? 10f : 1f;
                        // The clamp keeps the stored level within 0 to 100 whatever value the
                        // slider reports.
                        IxbeLia.Rendering.AntiLag.DustLevel = Utils.Clamp((int)(Math.Round(f * 100 / round) * round), 0, 100);
                    }, 6940);

                case "Use Windows Cursor":
                    return MenuControls.MakeToggle(cheat, color, () => InputState.NativeCursor, evt => MenuControls.OnToggleClicked(evt, cheat, ref InputState.NativeCursor));

                case "Enhanced Chat Box":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Community.ChatTools.EnhancedChat, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Community.ChatTools.EnhancedChat));

                case "Mute Game Sound":
                    // Muting goes through Toggle rather than a ref field, so this handler never
                    // writes Muted itself.
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Music.MuteAll.Muted, evt => IxbeLia.Music.MuteAll.Toggle());

                case "Keep Chat Between Worlds":
                    return MenuControls.MakeToggle(cheat, color, () => IxbeLia.Community.ChatTools.KeepChat, evt => MenuControls.OnToggleClicked(evt, cheat, ref IxbeLia.Community.ChatTools.KeepChat));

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

        /// <summary>Turns the client features off.</summary>
        internal static void DisableAll()
        {
            IxbeLia.Rendering.FullbrightLighting.Set(0f, true);
            InputState.NativeCursor = false;
            IxbeLia.Community.ChatTools.KeepChat = false;
            IxbeLia.Rendering.WorldView.DisableAll();
        }

        internal static string Tooltip(string name)
        {
            switch (name)
            {
                case "Use Windows Cursor": return "Uses the Windows mouse cursor instead of the Terraria cursor.";
                case "Enhanced Chat Box": return "Multi-line chat: Shift+Enter for a new line, the box grows up to 3 lines and then scrolls.\nClick to move the cursor, drag or Shift+arrows to select, Ctrl+A/C/X/V/Z, Ctrl+arrows jump words.";
                case "Mute Game Sound": return "Turns music, sound and ambient volume off, and back to the volumes you had (.mute).";
                case "Keep Chat Between Worlds": return "Keeps the chat history when you leave a world or server (.keepchat).";
                case "Use CRT Shader": return "Use the unused CRT Shader.";
                case "Use GameBoy Shader": return "Use the unused GameBoy Shader.\nMay not be visually pleasing - please disable if your eyes hurt.";
                case "Disable Blood Moon Shader": return "Disables the shader during a Blood Moon.";
                case "Disable Moon Lord Shader": return "Disables the annoying shader when Moon Lord is alive.";
                case "Dust Level": return "How much dust should be created overall.\n100% is normal, 0% disables dust.\nHold LeftShift to adjust this by 10%.";
                // Names without a tooltip return null, so callers must accept null.
                default: return null;
            }
        }
    }
}
