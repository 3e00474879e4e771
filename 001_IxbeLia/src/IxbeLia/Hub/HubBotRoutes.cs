using System;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxbeLia.Hub
{
    /// <summary>The Connection page of the bots: how many may join from one address, and whether the rest go through proxies.</summary>
    internal static class HubBotRoutes
    {
        [Setting("BotsPerIp", Min = 1, Max = 50)] public static int PerIp = 5;
        [Setting("BotsThroughProxies")] public static bool ThroughProxies;

        public static int Draw(SpriteBatch sb, int x, int y, int width)
        {
            int top = y;
            y += HubBotSets.Hint(sb, x, y, width, "Bots connect from your own address first. Servers let in only so many players from one address: past that, the next bots go through proxies (Proxy section) or wait.");
            y += HubBotSets.Switches(sb, x, y, width, new (string, string, string, bool, Action)[]
            {
                ("routes:proxies", "Through proxies", "Bots past the limit use the proxies of the Proxy section", ThroughProxies, () => { ThroughProxies = !ThroughProxies; ClientSettings.Save(); }),
            });
            y += HubBotSets.Stepper(sb, "routes:perip", "Bots per address", "Never more than this from one address (the server's limit)", PerIp, 1, 50, 1,
                v => { PerIp = (int)v; ClientSettings.Save(); }, x, y, width);
            return y - top;
        }
    }
}
