/*
 * Checks the wiki click by putting a recording platform in Platform.Current, so that any URL the
 * click asks to open is collected instead of opened. Wiki.TryWikiClick is then tried on an Iron
 * Pickaxe, first with no cursor override and then with the wiki cursor.
 */
using System;
using System.Collections.Generic;
using IxbeLia.Misc;
using ReLogic.OS;
using Terraria;
using Terraria.ID;
using Xunit;

namespace IxbeLia.Tests.Core
{
    public class WikiTests
    {
        /// <summary>The system's platform, with a browser that only writes down what it was asked to open.</summary>
        sealed class RecordingPlatform : Platform
        {
            public readonly List<string> Opened = new List<string>();

            /// <summary>
            /// Registering the path service in the constructor sends every OpenURL call on this
            /// platform into the shared Opened list.
            /// </summary>
            public RecordingPlatform() : base(PlatformType.Linux) => RegisterService<IPathService>(new Paths(Opened));

            public override void InitializeClientServices(IntPtr windowHandle) { }

            sealed class Paths : IPathService
            {
                readonly List<string> opened;
                public Paths(List<string> opened) => this.opened = opened;
                /// <summary>
                /// Storage paths come back unchanged, because the test only needs OpenURL.
                /// </summary>
                public string GetStoragePath(string subfolder) => subfolder;
                public void OpenURL(string url) => opened.Add(url);
            }
        }

        /// <summary>A click on an item opens its wiki search only while the wiki cursor is on.</summary>
        [Fact]
        public void ClickingAnItemWithTheWikiCursorOpensItsWikiPage()
        {
            HeadlessRun.Output.ToString();
            Platform system = Platform.Current;
            int cursor = Main.cursorOverride;
            var platform = new RecordingPlatform();
            Platform.Current = platform;
            try
            {
                var item = new Item();
                item.SetDefaults(ItemID.IronPickaxe);
                // With -1 there is no cursor override, so the click is refused and nothing is
                // recorded, as the single-entry list checked below confirms.
                Main.cursorOverride = -1;
                Assert.False(Wiki.TryWikiClick(item));
                Main.cursorOverride = Wiki.WikiCursorId;
                Assert.True(Wiki.TryWikiClick(item));
                string search = Uri.EscapeDataString(Lang.GetItemNameValue(ItemID.IronPickaxe));
                Assert.Equal(new[] { "https://terraria.wiki.gg/wiki/Special:Search?search=" + search + "&go=Go" }, platform.Opened);
            }
            finally
            {
                // Both statics are restored even when an assert fails, because every test shares
                // one process.
                Platform.Current = system;
                Main.cursorOverride = cursor;
            }
        }
    }
}
