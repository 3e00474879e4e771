/*
 * Builds the settings controls for the AFK chat assistant and their hover text. Entries supplies
 * the setting names. Create turns one name into a toggle, button or slider bound to static members
 * of AiAssistant, and Tooltip gives help text for the same name. Toggles flip a flag, persist it
 * and play an on or off sound, and sliders map a stored value to a 0–1 fraction and back. Buttons
 * run assistant actions: a test query, a memory reset, and opening or reloading the config file.
 * No state is kept here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using IxbeLia.Assistant;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Terraria.Audio;
using Terraria.ID;
using Terraria.UI;

namespace IxbeLia.Menu
{
    /// <summary>
    /// Menu "AI": the AFK assistant that answers for you in the chat.
    /// </summary>
    public static class AiMenu
    {
        /// <summary>
        /// Each string must match a case label in Create, and one in Tooltip for help text,
        /// exactly; otherwise Create yields an empty UIElement and Tooltip yields null.
        /// </summary>
        internal static readonly List<string> Entries = new List<string>
        {
            "AFK AI",
            "Reply to Everyone",
            "Lowercase Replies",
            "Remove Accents",
            "Remove Emojis",
            "Include Game Info",
            "AI Model",
            "AI Temperature",
            "AI Reply Delay",
            "AI Cooldown",
            "AI Context Messages",
            "Test AI",
            "Forget Conversation",
            "Edit AI Config (Prompt, About Me, Key...)",
            "Reload AI Config",
            "Disable All",
        };

        /// <summary>
        /// Controls get getter lambdas rather than current values, so they can read AiAssistant's
        /// state as it is when asked, even after a chat command changes it.
        /// </summary>
        internal static UIElement Create(string cheat, Color color)
        {
            switch (cheat)
            {
                // The master switch goes through AiAssistant.Toggle instead of being flipped here,
                // and the sound is picked from Enabled after the toggle, so it matches the new
                // state.
                case "AFK AI":
                    return MenuControls.MakeToggle(cheat, color, () => AiAssistant.Enabled,
                        _ => { AiAssistant.Toggle(); PlaySound(AiAssistant.Enabled); });

                // The other flags are flipped in place and then written with Save, and the sound
                // reflects the value after the flip.
                case "Reply to Everyone":
                    return MenuControls.MakeToggle(cheat, color, () => AiAssistant.ReplyToEveryone,
                        _ => { AiAssistant.ReplyToEveryone = !AiAssistant.ReplyToEveryone; AiAssistant.Save(); PlaySound(AiAssistant.ReplyToEveryone); });

                case "Lowercase Replies":
                    return MenuControls.MakeToggle(cheat, color, () => AiAssistant.Lowercase,
                        _ => { AiAssistant.Lowercase = !AiAssistant.Lowercase; AiAssistant.Save(); PlaySound(AiAssistant.Lowercase); });

                case "Remove Accents":
                    return MenuControls.MakeToggle(cheat, color, () => AiAssistant.RemoveAccents,
                        _ => { AiAssistant.RemoveAccents = !AiAssistant.RemoveAccents; AiAssistant.Save(); PlaySound(AiAssistant.RemoveAccents); });

                case "Remove Emojis":
                    return MenuControls.MakeToggle(cheat, color, () => AiAssistant.RemoveEmojis,
                        _ => { AiAssistant.RemoveEmojis = !AiAssistant.RemoveEmojis; AiAssistant.Save(); PlaySound(AiAssistant.RemoveEmojis); });

                case "Include Game Info":
                    return MenuControls.MakeToggle(cheat, color, () => AiAssistant.IncludeGameInfo,
                        _ => { AiAssistant.IncludeGameInfo = !AiAssistant.IncludeGameInfo; AiAssistant.Save(); PlaySound(AiAssistant.IncludeGameInfo); });

                // The label is rebuilt from Model on each call, so after CycleModel it names the
                // newly chosen model.
                case "AI Model":
                    return MenuControls.MakeButton(cheat, color,
                        () => $"AI Model: {AiAssistant.Model}",
                        () => { SoundEngine.PlaySound(SoundID.MenuTick); AiAssistant.CycleModel(); }, null);

                // Sliders work on a 0–1 fraction: the getter divides by the maximum and the setter
                // multiplies back and rounds. With a maximum of 1.5, a fraction of 0.5 sets
                // Temperature to 0.75, and a stored 0.3 places the knob at 0.2. Invariant culture
                // keeps a dot as the decimal mark in the label.
                case "AI Temperature":
                    return MenuControls.MakeSlider(cheat, color,
                        () => $"AI Creativity (Temperature): {AiAssistant.Temperature.ToString("0.00", CultureInfo.InvariantCulture)}",
                        () => AiAssistant.Temperature / 1.5f,
                        f => AiAssistant.Temperature = (float)Math.Round(1.5f * f, 2),
                        6915);

                // Maximum 15 s, rounded to one decimal; a fraction of 0.5 stores 7.5 s.
                case "AI Reply Delay":
                    return MenuControls.MakeSlider(cheat, color,
                        () => $"AI Reply Delay: {AiAssistant.ReplyDelaySeconds.ToString("0.0", CultureInfo.InvariantCulture)} s",
                        () => AiAssistant.ReplyDelaySeconds / 15f,
                        f => AiAssistant.ReplyDelaySeconds = (float)Math.Round(15f * f, 1),
                        6916);

                // Whole seconds up to 60; a fraction of 0.26 gives 15.6, which rounds to 16.
                case "AI Cooldown":
                    return MenuControls.MakeSlider(cheat, color,
                        () => $"AI Cooldown Between Replies: {AiAssistant.CooldownSeconds} s",
                        () => AiAssistant.CooldownSeconds / 60f,
                        f => AiAssistant.CooldownSeconds = (int)Math.Round(60f * f),
                        6917);

                // Whole message count up to 100, so 0.42 stores 42; the label also shows
                // ContextMinutes, which this slider never changes.
                case "AI Context Messages":
                    return MenuControls.MakeSlider(cheat, color,
                        () => $"AI Memory: last {AiAssistant.ContextMessages} messages ({AiAssistant.ContextMinutes} min)",
                        () => AiAssistant.ContextMessages / 100f,
                        f => AiAssistant.ContextMessages = (int)Math.Round(100f * f),
                        6918);

                // Test and Forget build the text and split tokens of the .ai test and .ai forget
                // commands by hand and hand them to HandleCommand with the name "ai".
                case "Test AI":
                    return MenuControls.MakeButton(cheat, color, () => cheat,
                        () => { SoundEngine.PlaySound(SoundID.MenuTick); AiAssistant.HandleCommand("ai", ".ai test", new[] { ".ai", "test" }); }, null);

                case "Forget Conversation":
                    return MenuControls.MakeButton(cheat, color, () => cheat,
                        () => { SoundEngine.PlaySound(SoundID.MenuTick); AiAssistant.HandleCommand("ai", ".ai forget", new[] { ".ai", "forget" }); }, null);

                case "Edit AI Config (Prompt, About Me, Key...)":
                    return MenuControls.MakeButton(cheat, color, () => cheat,
                        () => { SoundEngine.PlaySound(SoundID.MenuTick); AiAssistant.OpenConfigFile(); }, null);

                // Load rereads the file, then the chat notice names ConfigPath so the user sees
                // which file was read.
                case "Reload AI Config":
                    return MenuControls.MakeButton(cheat, color, () => cheat,
                        () => { SoundEngine.PlaySound(SoundID.MenuTick); AiAssistant.Load(); ClientChat.Info($"Reloaded {AiAssistant.ConfigPath}"); }, null);

                case "Disable All":
                    return MenuControls.MakeButton(cheat, color, () => cheat,
                        () => { SoundEngine.PlaySound(SoundID.MenuClose); DisableAll(); }, null);
            }

            return new UIElement();
        }

        /// <summary>
        /// Only the master switch and Reply to Everyone are cleared and saved; text options, model
        /// and timings keep their values.
        /// </summary>
        internal static void DisableAll()
        {
            AiAssistant.Enabled = false;
            AiAssistant.ReplyToEveryone = false;
            AiAssistant.Save();
        }

        private static void PlaySound(bool enabled)
        {
            SoundEngine.PlaySound(enabled ? SoundID.MenuOpen : SoundID.MenuClose, -1, -1);
        }

        /// <summary>
        /// Disable All has no case here and, like any unknown name, gets null.
        /// </summary>
        internal static string Tooltip(string name)
        {
            switch (name)
            {
                case "AFK AI":
                    return "Answers for you in the chat when someone mentions you (.ai / .afk, .afk --nick a,b).";
                case "Reply to Everyone":
                    return "Also answer messages that do not mention you, when the AI thinks they are meant for you.";
                case "Lowercase Replies":
                    return "Write the replies in lowercase.";
                case "Remove Accents":
                    return "Remove accents and the Spanish opening marks from the replies.";
                case "Remove Emojis":
                    return "Remove emojis and symbols from the replies.";
                case "Include Game Info":
                    return "Tell the AI the world, the players online and your character's state.";
                case "AI Model":
                    return "Click to cycle between Groq models (.ai model <name> for any other).";
                case "AI Temperature":
                    return "Lower = more predictable replies, higher = more creative.";
                case "AI Reply Delay":
                    return "Waits this long before sending, so it looks like a person typing.";
                case "AI Cooldown":
                    return "Minimum time between two replies.";
                case "AI Context Messages":
                    return "How many chat messages the AI remembers (also ContextMinutes in EllaLin.json).";
                case "Test AI":
                    return "Asks the AI something and shows the answer only to you (.ai test <message>).";
                case "Forget Conversation":
                    return "Clears what the AI remembers of the chat (.ai forget).";
                case "Edit AI Config (Prompt, About Me, Key...)":
                    return "Opens EllaLin.json: SystemPrompt (empty = automatic), AboutMe, Nicknames, ReplyLanguage, ApiKey...\nPress Reload AI Config after saving.";
                case "Reload AI Config":
                    return "Reloads EllaLin.json.";
            }
            return null;
        }
    }
}
