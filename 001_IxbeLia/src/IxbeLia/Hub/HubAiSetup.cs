/*
 * Draws the AI connection settings panel: the Groq key, two optional Plugin Maker keys, the chat
 * endpoint, a search key and buttons for the settings file. Draw stacks each section below the
 * last, adding the height every helper returns plus a gap, and returns the total height to its
 * caller. Key tests run on a background task and post their results back through
 * Main.QueueMainThreadAction, so the static status fields change only on the main thread and the
 * next frame draws them. Typed text lives in static fields between frames, because the panel is
 * redrawn from scratch every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Assistant;
using IxbeLia.Assistant.PluginMaker;
using IxbeLia.Community;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Hub
{
    /// <summary>
    /// Where you paste your OWN free key. IxbeLia ships with one shared across every player, which
    /// is why it runs out of daily tokens; your own does not run out as fast. The test calls Groq for its
    /// model list, so it checks the key without spending a token.
    /// </summary>
    static class HubAiSetup
    {
        const int LabelWidth = 130;
        /// <summary>
        /// _endpoint is null until DrawEndpoint seeds it from the saved endpoint; _test holds the
        /// last Groq test message, or null when there is nothing to show.
        /// </summary>
        static string _endpoint, _key = "", _brave = "", _test;
        /// <summary>
        /// _testing disables the test button while a check runs; _testOk picks the colour of _test.
        /// </summary>
        static bool _testing, _testOk;
        static HubTheme Theme => HubTheme.Current;

        public static string Summary()
        {
            // With no key at all, this wins over the built-in or own distinction.
            if (!AiAssistant.HasKey) return "No key";
            return UsingBuiltIn ? "Built-in key (shared)" : "Your own key";
        }

        /// <summary>
        /// A key counts as built-in only if it equals the default exactly, so pasting the shared
        /// key by hand also reads as built-in.
        /// </summary>
        static bool UsingBuiltIn => AiAssistant.ApiKey == AiAssistant.DefaultApiKey;

        public static int Draw(SpriteBatch sb, int x, int y, int width)
        {
            int start = y;
            HubIcon icon = HubIcon.Item(ItemID.GoldenKey);
            icon.Draw(sb, new Rectangle(x + 2, y + 2, 22, 22), Color.White, 2f, 0f);
            HubKit.Text(sb, "Connection", x + 30, y + 4, Theme.Accent, 0.92f, 0f);

            string[] explain = HubKit.Wrap("The AI runs on Groq, which is free. IxbeLia comes with a built-in key that every player shares, so its daily tokens run out fast; your own free key (console.groq.com/keys) is all yours.", width - 34, 0.72f);
            for (int i = 0; i < explain.Length; i++)
                HubKit.Text(sb, explain[i], x + 30, y + 28 + i * 18, Theme.Muted, 0.72f);
            y += 36 + explain.Length * 18 + 8;

            y += DrawGroqKey(sb, x, y, width) + 14;
            // Loads the Plugin Maker settings before the provider sections read their keys from
            // them.
            PluginAiSettings.EnsureLoaded();
            y += DrawProviderKey(sb, x, y, width, AiProvider.Nvidia, "NVIDIA API key", "nvapi-...",
                "The Plugin Maker's models (DeepSeek, MiniMax, Mistral Large...). Free at build.nvidia.com: sign in, open any model, Get API Key.") + 14;
            y += DrawProviderKey(sb, x, y, width, AiProvider.Mistral, "Mistral API key", "optional",
                "Optional: Mistral's own models (Devstral, Codestral...) for the Plugin Maker. console.mistral.ai") + 14;
            y += DrawEndpoint(sb, x, y, width) + 14;
            y += DrawBrave(sb, x, y, width) + 14;

            // The config file, both ways: some people edit it directly.
            HubKit.Text(sb, "Settings file", x + 4, y + 8, Theme.Muted, 0.72f, LabelWidth - 8);
            int fieldX = x + LabelWidth;
            if (HubKit.Button(sb, "ai:setup:open", new Rectangle(fieldX, y, 120, 30), "Edit EllaLin.json", Theme.Slot, AiAssistant.ConfigPath))
            {
                AiAssistant.OpenConfigFile();
                HubInput.Sound(12);
            }
            if (HubKit.Button(sb, "ai:setup:reload", new Rectangle(fieldX + 128, y, 100, 30), "Reload", Theme.Slot, "Reads EllaLin.json again (after editing it by hand)"))
            {
                // Re-reading the file can change the endpoint, so clearing _endpoint makes
                // DrawEndpoint refill its field from the reloaded value on the next frame.
                AiAssistant.Load();
                _endpoint = null;
                HubInput.Sound(12);
            }
            y += 42;
            return y - start;
        }

        /// <summary>The Groq key .say and .ask send with. Pasting one of your own is what keeps a shared key from running out.</summary>
        static int DrawGroqKey(SpriteBatch sb, int x, int y, int width)
        {
            int start = y;
            HubKit.Text(sb, "Groq API key", x + 4, y + 8, Theme.Muted, 0.72f, LabelWidth - 8);
            int fieldX = x + LabelWidth;
            // Shows the saved key masked, never the raw key. The colour below stays plain for the
            // shared key and turns to the On colour for the player's own.
            string current = AiAssistant.HasKey ? Mask(AiAssistant.ApiKey) + (UsingBuiltIn ? "  (built-in, shared)" : "  (yours)") : "none";
            HubKit.Text(sb, current, fieldX + 2, y + 8, UsingBuiltIn ? Theme.Text : Theme.On, 0.74f, width - LabelWidth - 4);
            y += 34;

            const int buttonWidth = 90;
            // The field shrinks so the Save button (90 + 8) and the second button fit to its
            // right, but never below 160 px. With width 600 it is 600 − 130 − 90 − 8 − 116 = 256;
            // with width 400 the result is 56, so it clamps to 160.
            Rectangle box = new Rectangle(fieldX, y, Math.Max(160, width - LabelWidth - buttonWidth - 8 - 116), 30);
            _key = HubKit.Field(sb, "ai:setup:key", box, _key, "Paste your key (gsk_...)", 120, HubIcon.Item(ItemID.GoldenKey), acceptsColors: true);
            // Anything shorter than 20 trimmed characters is not accepted as a key, whether it
            // comes from the button or from Enter.
            bool typed = _key.Trim().Length >= 20;
            bool fromKeyboard = HubInput.Focus == "ai:setup:key" && Terraria.Main.inputTextEnter;
            // Enter counts only while this field has focus, and the outer && typed means a
            // too-short key is ignored even then.
            if ((HubKit.Button(sb, "ai:setup:key:save", new Rectangle(box.Right + 8, y, buttonWidth, 30), "Save", Theme.On * 0.6f, "Use this key from now on", typed) || fromKeyboard) && typed)
            {
                AiAssistant.ApiKey = _key.Trim();
                AiAssistant.Save();
                _key = "";
                // The old test result described the previous key, so it is cleared before the new
                // key is tested.
                _test = null;
                // Clears Terraria's pending text input so the Enter that saved the key does not
                // reach another field.
                Terraria.Main.clrInput();
                HubInput.Sound(10);
                // Each save starts a connection test at once, so the player sees straight away
                // whether the pasted key works.
                Test(AiAssistant.ApiKey);
            }
            // Enabled only while a different key is in use, since going back to the built-in key
            // would otherwise change nothing.
            if (HubKit.Button(sb, "ai:setup:key:default", new Rectangle(box.Right + 8 + 98, y, 100, 30), "Built-in", Theme.Slot, "Go back to the key that comes with IxbeLia", !UsingBuiltIn))
            {
                AiAssistant.ApiKey = AiAssistant.DefaultApiKey;
                AiAssistant.Save();
                _test = null;
                HubInput.Sound(11);
            }
            y += 38;

            // Test and where to get one. The test only asks for the model list, so it costs nothing.
            if (HubKit.Button(sb, "ai:setup:test", new Rectangle(fieldX, y, 140, 28),
                _testing ? "Testing..." : "Test connection", Theme.Slot, "Checks the key without spending tokens", !_testing && AiAssistant.HasKey))
            {
                Test(AiAssistant.ApiKey);
                HubInput.Sound(12);
            }
            if (HubKit.Button(sb, "ai:setup:get", new Rectangle(fieldX + 148, y, 150, 28),
                "Get a free key", Theme.Slot, "console.groq.com/keys"))
            {
                ChatLinks.Open("https://console.groq.com/keys");
                HubInput.Sound(12);
            }
            if (_test != null)
                HubKit.Text(sb, _test, fieldX + 148 + 158, y + 6, _testOk ? Theme.On : Theme.Danger, 0.7f, width - LabelWidth - 310);
            y += 34;
            return y - start;
        }

        /// <summary>Any OpenAI-style service works here; Groq stays the default.</summary>
        static int DrawEndpoint(SpriteBatch sb, int x, int y, int width)
        {
            HubKit.Text(sb, "Endpoint", x + 4, y + 8, Theme.Muted, 0.72f, LabelWidth - 8);
            // Seeds the field from the saved endpoint only when _endpoint is null, so text being
            // edited survives across frames.
            _endpoint = _endpoint ?? AiAssistant.Endpoint;
            Rectangle box = new Rectangle(x + LabelWidth, y, Math.Max(160, width - LabelWidth - 90 - 8 - 116), 30);
            _endpoint = HubKit.Field(sb, "ai:setup:endpoint", box, _endpoint, AiAssistant.DefaultEndpoint, 200, HubIcon.Item(ItemID.Wire), acceptsColors: true);
            // Save is enabled only for text that starts with "http" (in any case) and differs from
            // the saved endpoint. Re-saving the same address or saving a blank does nothing.
            bool dirty = _endpoint.Trim().StartsWith("http", StringComparison.OrdinalIgnoreCase) && _endpoint.Trim() != AiAssistant.Endpoint;
            if (HubKit.Button(sb, "ai:setup:endpoint:save", new Rectangle(box.Right + 8, y, 90, 30), "Save", Theme.On * 0.6f, enabled: dirty) && dirty)
            {
                AiAssistant.Endpoint = _endpoint.Trim();
                AiAssistant.Save();
                HubInput.Sound(10);
            }
            if (HubKit.Button(sb, "ai:setup:endpoint:reset", new Rectangle(box.Right + 8 + 98, y, 100, 30), "Default", Theme.Slot, "Groq's own address", AiAssistant.Endpoint != AiAssistant.DefaultEndpoint))
            {
                AiAssistant.Endpoint = AiAssistant.DefaultEndpoint;
                // Also resets the field, or the edited text would stay visible and the Save button
                // would enable again.
                _endpoint = AiAssistant.Endpoint;
                AiAssistant.Save();
                HubInput.Sound(11);
            }
            HubKit.Text(sb, "Any OpenAI-compatible chat address works for the AFK replies; web search in .ask needs Groq.", x + LabelWidth, y + 36, Theme.Muted * 0.9f, 0.62f, width - LabelWidth);
            // A fixed height: the row, then one line of small text below it at y + 36.
            return 54;
        }

        /// <summary>The search API .ask falls back to when Groq's own browser has run out of tokens.</summary>
        static int DrawBrave(SpriteBatch sb, int x, int y, int width)
        {
            HubKit.Text(sb, "Search API key", x + 4, y + 8, Theme.Muted, 0.72f, LabelWidth - 8);
            bool has = !string.IsNullOrWhiteSpace(AskAssistant.BraveKey);
            int fieldX = x + LabelWidth;
            HubKit.Text(sb, has ? Mask(AskAssistant.BraveKey) + "  (Brave Search)" : "none (optional)", fieldX + 2, y + 8, has ? Theme.On : Theme.Muted, 0.74f);
            y += 34;
            Rectangle box = new Rectangle(fieldX, y, Math.Max(160, width - LabelWidth - 90 - 8 - 116), 30);
            _brave = HubKit.Field(sb, "ai:setup:brave", box, _brave, "Brave Search API key (free plan)", 80, HubIcon.Item(ItemID.Binoculars), acceptsColors: true);
            // A search key needs at least 10 trimmed characters to be saved.
            bool ok = _brave.Trim().Length >= 10;
            bool fromKeyboard = HubInput.Focus == "ai:setup:brave" && Terraria.Main.inputTextEnter;
            if ((HubKit.Button(sb, "ai:setup:brave:save", new Rectangle(box.Right + 8, y, 90, 30), "Save", Theme.On * 0.6f, enabled: ok) || fromKeyboard) && ok)
            {
                AskAssistant.BraveKey = _brave.Trim();
                _brave = "";
                Terraria.Main.clrInput();
                // The search key is kept in ClientSettings, not in the AI config file that Save
                // and Reload touch.
                ClientSettings.Save();
                HubInput.Sound(10);
            }
            if (HubKit.Button(sb, "ai:setup:brave:clear", new Rectangle(box.Right + 8 + 98, y, 100, 30), "Remove", Theme.Slot, "Use only the free search engines", has))
            {
                AskAssistant.BraveKey = "";
                ClientSettings.Save();
                HubInput.Sound(11);
            }
            string[] explain = HubKit.Wrap(".ask searches with Groq's browser; when Groq's daily tokens run out it searches DuckDuckGo, Brave and Wikipedia from here, which may ask for a captcha after many questions. A free key from brave.com/search/api avoids that.", width - LabelWidth, 0.62f);
            for (int i = 0; i < explain.Length; i++)
                HubKit.Text(sb, explain[i], fieldX, y + 36 + i * 15, Theme.Muted * 0.9f, 0.62f);
            // The header and input rows take 70 px, plus 15 px for each wrapped note line.
            return 70 + explain.Length * 15;
        }

        /// <summary>A lab's own key, where the Plugin Maker looks for it.</summary>
        static int DrawProviderKey(SpriteBatch sb, int x, int y, int width, AiProvider provider, string label, string placeholder, string note)
        {
            int start = y;
            string id = provider.Id;
            HubKit.Text(sb, label, x + 4, y + 8, Theme.Muted, 0.72f, LabelWidth - 8);
            int fieldX = x + LabelWidth;
            string current = provider.Key();
            bool has = !string.IsNullOrWhiteSpace(current);
            HubKit.Text(sb, has ? PluginAiSettings.Mask(current) : "none", fieldX + 2, y + 8, has ? Theme.On : Theme.Muted, 0.74f, width - LabelWidth - 4);
            y += 34;

            // Text typed into each provider field is kept under the provider's Id, so the NVIDIA
            // and Mistral sections don't share one input.
            _providerInput.TryGetValue(id, out string typed); typed = typed ?? "";
            const int buttonWidth = 90;
            Rectangle box = new Rectangle(fieldX, y, Math.Max(160, width - LabelWidth - buttonWidth - 8 - 116), 30);
            typed = HubKit.Field(sb, "ai:setup:" + id, box, typed, "Paste your key (" + placeholder + ")", 200, HubIcon.Item(ItemID.GoldenKey), acceptsColors: true);
            _providerInput[id] = typed;
            // Provider keys need at least 16 trimmed characters before Save or Enter accepts them.
            bool ok = typed.Trim().Length >= 16;
            bool fromKeyboard = HubInput.Focus == "ai:setup:" + id && Terraria.Main.inputTextEnter;
            if ((HubKit.Button(sb, "ai:setup:" + id + ":save", new Rectangle(box.Right + 8, y, buttonWidth, 30), "Save", Theme.On * 0.6f, "Use this key from now on", ok) || fromKeyboard) && ok)
            {
                SetProviderKey(provider, typed.Trim());
                _providerInput[id] = "";
                Main.clrInput();
                HubInput.Sound(10);
                // Tests the new key right away. TestProvider reads the key from the provider
                // again, after SetProviderKey has stored it.
                TestProvider(provider);
            }
            if (HubKit.Button(sb, "ai:setup:" + id + ":clear", new Rectangle(box.Right + 8 + 98, y, 100, 30), "Remove", Theme.Slot, "Forget this key", has))
            {
                SetProviderKey(provider, "");
                // Removing the key also drops its old test result, so a stale "Connected" message
                // does not outlive the key.
                _providerTest.Remove(id);
                HubInput.Sound(11);
            }
            y += 38;

            // The test button stays disabled while this provider's check runs, and also when no
            // key is stored.
            bool testing = _providerTesting.Contains(id);
            if (HubKit.Button(sb, "ai:setup:" + id + ":test", new Rectangle(fieldX, y, 140, 28),
                testing ? "Testing..." : "Test key", Theme.Slot, "Checks that the key works", !testing && has))
            {
                TestProvider(provider);
                HubInput.Sound(12);
            }
            if (HubKit.Button(sb, "ai:setup:" + id + ":get", new Rectangle(fieldX + 148, y, 150, 28),
                "Get a free key", Theme.Slot, provider.KeyPage))
            {
                ChatLinks.Open("https://" + provider.KeyPage);
                HubInput.Sound(12);
            }
            // The colour falls back to Danger when no success flag has been recorded for this
            // provider.
            if (_providerTest.TryGetValue(id, out string result))
                HubKit.Text(sb, result, fieldX + 148 + 158, y + 6, _providerOk.TryGetValue(id, out bool good) && good ? Theme.On : Theme.Danger, 0.7f, width - LabelWidth - 310);
            y += 34;

            string[] explain = HubKit.Wrap(note, width - LabelWidth, 0.62f, 2);
            for (int i = 0; i < explain.Length; i++)
                HubKit.Text(sb, explain[i], fieldX, y + i * 15, Theme.Muted * 0.9f, 0.62f);
            y += explain.Length * 15;
            return y - start;
        }

        static void SetProviderKey(AiProvider provider, string key)
        {
            // Only NVIDIA and Mistral map to a setting here. Settings are saved after either
            // branch, even when the provider matches neither.
            if (provider == AiProvider.Nvidia) PluginAiSettings.NvidiaKey = key;
            else if (provider == AiProvider.Mistral) PluginAiSettings.MistralKey = key;
            PluginAiSettings.Save();
        }

        /// <summary>A throwaway call: it proves the key works and the lab is reachable from here.</summary>
        static void TestProvider(AiProvider provider)
        {
            string id = provider.Id;
            // The Id and key are read on the calling thread before the task starts, so the
            // background call uses the key as it was when the test began.
            string key = provider.Key();
            // The provider is marked busy and its old result is cleared first, so the button reads
            // "Testing..." and no stale message shows while the call runs.
            _providerTesting.Add(id);
            _providerTest.Remove(id);
            System.Threading.Tasks.Task.Run(() =>
            {
                string text; bool ok;
                try
                {
                    AiCall.TestKey(provider, key);
                    text = "Connected: the key works";
                    ok = true;
                }
                catch (Exception e)
                {
                    text = "Failed: " + e.Message;
                    ok = false;
                }
                // Every change to the shared dictionaries goes through the main thread. The task
                // itself only computes the message and the flag.
                Main.QueueMainThreadAction(() =>
                {
                    _providerTesting.Remove(id);
                    _providerTest[id] = text;
                    _providerOk[id] = ok;
                });
            });
        }

        /// <summary>Asks for the model list, so it also says whether the web search will work.</summary>
        static void Test(string key)
        {
            // State is reset before the task starts, so the UI switches to "Testing..." on the
            // same frame as the click.
            _testing = true;
            _test = null;
            // The endpoint is read before the task starts; a change made while the test runs does
            // not affect it.
            string endpoint = AiAssistant.Endpoint;
            System.Threading.Tasks.Task.Run(() =>
            {
                string text; bool ok;
                try
                {
                    System.Collections.Generic.List<string> models = GroqClient.TestKey(key, endpoint);
                    // Any model whose name contains "gpt-oss" counts as search-capable. For
                    // example, 20 models including one such model give "Connected: 20 models, web
                    // search ready".
                    bool search = models.Any(m => m.Contains("gpt-oss"));
                    text = "Connected: " + models.Count + " models" + (search ? ", web search ready" : "");
                    ok = true;
                }
                catch (Exception e)
                {
                    text = "Failed: " + e.Message;
                    ok = false;
                }
                Main.QueueMainThreadAction(() => { _testing = false; _test = text; _testOk = ok; });
            });
        }

        static string Mask(string key)
        {
            key = (key ?? "").Trim();
            // Keys of 12 characters or fewer become all asterisks. Longer keys show the first 8
            // and last 4 characters around "...": a 40-character key shows 15 characters in all. A
            // null key masks to an empty string.
            return key.Length <= 12 ? new string('*', key.Length) : key.Substring(0, 8) + "..." + key.Substring(key.Length - 4);
        }

        /// <summary>
        /// These four collections are all keyed by provider Id: typed text, last test message, last
        /// test success, and which providers have a test running.
        /// </summary>
        static readonly Dictionary<string, string> _providerInput = new Dictionary<string, string>();
        static readonly Dictionary<string, string> _providerTest = new Dictionary<string, string>();
        static readonly Dictionary<string, bool> _providerOk = new Dictionary<string, bool>();
        static readonly HashSet<string> _providerTesting = new HashSet<string>();
    }
}
