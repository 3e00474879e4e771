/*
 * Scales the game's creature spawn rate and spawn cap using two hotkey-controlled multipliers. The
 * values are written into private static NPC fields only while the N toggle is on. Changes made
 * while it is off are remembered and applied on the next toggle.
 */
using Microsoft.Xna.Framework.Input;
using System;
using System.Reflection;
using Terraria;

namespace Terraria_NorteVio.Modules
{
    internal class SpawnRates : Module
    {
        protected bool Toggled;
        protected float spawnScaling = 1f;
        protected float maxScaling = 1f;

        protected override string GetHelpText()
        {
            return $"Spawn Rates:\n+: Increase Spawn Rate\n-: Decrease Spawn Rate\nAlt + +: Increase Max Spawns\nAlt + -: Decrease Max Spawns\nN: Toggle set settings";
        }

        public static int MaxSpawns
        {
            get
            {
                // Looks up the non-public static field by reflection on every get and set.
                return (int)typeof(NPC).GetTypeInfo().GetField("defaultMaxSpawns", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            }
            set
            {
                typeof(NPC).GetTypeInfo().GetField("defaultMaxSpawns", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
            }
        }

        public static int SpawnRate
        {
            get
            {
                return (int)typeof(NPC).GetTypeInfo().GetField("defaultSpawnRate", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            }
            set
            {
                typeof(NPC).GetTypeInfo().GetField("defaultSpawnRate", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
            }
        }


        public override void OnInitialize()
        {
            Hotkeys.Add(new Hotkey
            {
                Key = Keys.N,
                InGameOnly = true,
                Action = () =>
                {
                    // Turning off writes back 600 and 5, the same bases the scaling formulas start
                    // from. Turning on reapplies the remembered multipliers, and each one posts
                    // its own chat message.
                    Toggled = !Toggled;
                    if (!Toggled)
                    {
                        SpawnRate = 600;
                        MaxSpawns = 5;

                        Utils.ChatMessage($"Spawnrates & Max Spawns have been reset to default!");
                        return;
                    }
                    SetSpawnRateScaling(spawnScaling);
                    SetMaxSpawnsScaling(maxScaling);
                }
            });

            Hotkeys.Add(new Hotkey
            {
                Key = Keys.OemPlus,
                InGameOnly = true,
                RepeatRate = 100,
                Action = () => SetSpawnRateScaling(spawnScaling + 1)
            });
            Hotkeys.Add(new Hotkey
            {
                Key = Keys.OemMinus,
                InGameOnly = true,
                RepeatRate = 100,
                Action = () => SetSpawnRateScaling(spawnScaling - 1)
            });

            Hotkeys.Add(new Hotkey
            {
                Key = Keys.OemPlus,
                Alt = true,
                InGameOnly = true,
                RepeatRate = 100,
                Action = () => SetMaxSpawnsScaling(maxScaling + 1)
            });
            Hotkeys.Add(new Hotkey
            {
                Key = Keys.OemMinus,
                Alt = true,
                InGameOnly = true,
                RepeatRate = 100,
                Action = () => SetMaxSpawnsScaling(maxScaling - 1)
            });

        }

        public void SetMaxSpawnsScaling(float mult)
        {
            // Clamped to 1 through 20, so 5 * mult gives a cap between 5 and 100. For example, 4x
            // writes 20.
            if (mult < 1) mult = 1;
            if (mult > 20) mult = 20;
            maxScaling = mult;
            if (Toggled) MaxSpawns = (int)(5 * mult);
            Utils.ChatMessage($"Max Spawns set to {mult:#.#}x");
        }

        public void SetSpawnRateScaling(float mult)
        {
            if (mult < 1) mult = 1;
            if (mult > 20) mult = 20;
            spawnScaling = mult;
            // Divides the base, so a larger multiplier stores a smaller value: 3x writes 200, and
            // 7x writes (int)85.7, which is 85.
            if (Toggled) SpawnRate = (int)(600 / mult);
            Utils.ChatMessage($"Spawnrate set to {mult:#.#}x");
        }
    }
}
