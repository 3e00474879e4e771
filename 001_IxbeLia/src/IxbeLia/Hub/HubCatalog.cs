using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Menu;
using Microsoft.Xna.Framework;
using Terraria.UI;

namespace IxbeLia.Hub
{
    /// <summary>What a feature card holds: a switch, a slider, a value to step through, a color or a button.</summary>
    internal enum FeatureKind { Toggle, Slider, Choice, Color, Action }

    /// <summary>Something a page holds besides its groups. No page sets one yet.</summary>
    internal sealed class HubEmbed
    {
    }

    /// <summary>
    /// One control of the panel. A native feature is written for the panel (its delegates set by the
    /// content list); a row wraps an entry of the classic panel and works through that entry.
    /// </summary>
    internal sealed class HubFeature
    {
        public string Id = "";
        public string Title = "";
        public string Description;
        public HubIcon Icon;
        public FeatureKind NativeKind;
        public FeatureKind Kind => NativeKind;

        public Func<bool> GetOn;
        public Action<bool> SetOn;
        public Func<float> GetSlider;
        public Action<float> SetSlider;
        public Func<string> GetValue;
        public Action<bool> Cycle;
        public Func<Color> GetColor;
        public Action<Color> SetColor;
        public Action ColorDone;
        public Color DefaultColor = Color.White;
        public Action Run;
        /// <summary>The second action of a classic button (its right click).</summary>
        public Action RunBack;

        public string Verb;
        public string Command;
        public string Keywords;
        /// <summary>A feature that changes the game: a switched-on one counts in "On right now" and Turn all off.</summary>
        public bool Cheat = true;
        public bool Wide;
        /// <summary>An action that asks for a second click.</summary>
        public bool Confirm;

        /// <summary>Where the catalog put it.</summary>
        public HubSection Section;
        public int PageIndex;
        public HubGroup Group;

        public bool IsOn
        {
            get
            {
                try { return GetOn != null && GetOn(); }
                catch (Exception e) { ClientLog.LogOnce(e); return false; }
            }
        }

        public string Value
        {
            get
            {
                try { return GetValue?.Invoke(); }
                catch (Exception e) { ClientLog.LogOnce(e); return null; }
            }
        }

        /// <summary>Whether every word typed is in its title, description, keywords or command.</summary>
        public bool Matches(string query) => HubFind.Matches(query, Title, Description, Keywords, Command, Section?.Title);
    }

    /// <summary>A search entry for a page that draws its own contents.</summary>
    internal sealed class HubFind
    {
        public string Title, Text, Keywords;
        public HubSection Section;
        public int PageIndex;

        public bool Matches(string query) => Matches(query, Title, Text, Keywords, Section?.Title);

        public static bool Matches(string query, params string[] fields)
        {
            string words = string.Join(" ", fields.Where(f => !string.IsNullOrEmpty(f)).Select(f => f + " " + Languages.L10n.T(f))).ToLowerInvariant();
            string[] parts = (query ?? "").ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length > 0 && parts.All(words.Contains);
        }
    }

    /// <summary>
    /// Builds the catalog: each call adds to the section, page and group added last. A group added
    /// before any page makes the section's one page, named like the section.
    /// </summary>
    internal sealed class CatalogBuilder
    {
        public List<HubSection> Sections { get; } = new List<HubSection>();
        public List<HubFind> Finds { get; } = new List<HubFind>();

        private HubSection _section;
        private HubPage _page;
        private HubGroup _group;

        public HubSection Section(string id, string title, string subtitle, HubIcon icon, Color accent)
        {
            _section = new HubSection(id, title, subtitle, icon, accent);
            Sections.Add(_section);
            _page = null;
            _group = null;
            return _section;
        }

        public HubPage Page(string title, HubIcon icon)
        {
            _page = new HubPage(title, icon);
            _section.Pages.Add(_page);
            _group = null;
            return _page;
        }

        public HubGroup Group(string title, HubIcon icon, string hint)
        {
            if (_page == null) Page(_section.Title, _section.Icon);
            _group = new HubGroup(title, icon, hint);
            _page.Groups.Add(_group);
            return _group;
        }

        public HubFeature Native(string id, string title, string description, HubIcon icon, FeatureKind kind)
        {
            return Add(new HubFeature { Id = id, Title = title, Description = description, Icon = icon, NativeKind = kind });
        }

        /// <summary>
        /// A row bound to the classic panel's entry <paramref name="classicName"/> ("name@Category" picks the
        /// entry of one category, for the names several categories share). An entry the classic panel
        /// doesn't have adds nothing.
        /// </summary>
        public HubFeature Row(string classicName, string title, string description, int icon, string keywords,
            string command, string verb, bool valueRow, bool cheat)
        {
            UIElement element = ClassicRows.Create(classicName, out string tooltip);
            HubFeature f = ClassicRows.Wrap(element, valueRow);
            if (f == null) return null;
            f.Id = "row:" + classicName;
            f.Title = title;
            f.Description = description ?? tooltip;
            f.Icon = HubIcon.Item(icon);
            f.Keywords = keywords;
            f.Command = command;
            f.Verb = verb ?? f.Verb;
            f.Cheat = cheat;
            return Add(f);
        }

        public void Find(string title, string text, string keywords)
        {
            Finds.Add(new HubFind { Title = title, Text = text, Keywords = keywords, Section = _section, PageIndex = Math.Max(0, _section.Pages.IndexOf(_page)) });
        }

        private HubFeature Add(HubFeature f)
        {
            if (_group == null) Group(_page?.Title ?? _section.Title, _section.Icon, null);
            f.Section = _section;
            f.PageIndex = _section.Pages.IndexOf(_page);
            f.Group = _group;
            _group.Features.Add(f);
            return f;
        }
    }

    /// <summary>The entries of the classic panel's pages, so a row of the new panel can work through one.</summary>
    internal static class ClassicRows
    {
        private static readonly (string Category, List<string> Entries, Func<string, Color, UIElement> Create, Func<string, string> Tooltip)[] Pages =
        {
            ("Informational", InfoMenu.Entries, InfoMenu.Create, InfoMenu.Tooltip),
            ("Render", RenderMenu.Entries, RenderMenu.Create, RenderMenu.Tooltip),
            ("Cosmetic", CosmeticMenu.Entries, CosmeticMenu.Create, CosmeticMenu.Tooltip),
            ("Audio Tweaks", AudioMenu.Entries, AudioMenu.Create, AudioMenu.Tooltip),
            ("Music", MusicMenu.Entries, MusicMenu.Create, MusicMenu.Tooltip),
            ("AI", AiMenu.Entries, AiMenu.Create, AiMenu.Tooltip),
        };

        public static UIElement Create(string classicName, out string tooltip)
        {
            tooltip = null;
            int at = classicName.IndexOf('@');
            string name = at < 0 ? classicName : classicName.Substring(0, at);
            string category = at < 0 ? null : classicName.Substring(at + 1);
            foreach (var page in Pages)
            {
                if ((category != null && page.Category != category) || !page.Entries.Contains(name)) continue;
                try
                {
                    tooltip = page.Tooltip(name);
                    return page.Create(name, Color.White);
                }
                catch (Exception e) { ClientLog.LogOnce(e); }
            }
            return null;
        }

        /// <summary>A feature that reads and clicks the classic control; null for a control it can't work.</summary>
        public static HubFeature Wrap(UIElement element, bool valueRow)
        {
            switch (element)
            {
                case MenuToggle toggle:
                    return new HubFeature { NativeKind = FeatureKind.Toggle, GetOn = () => toggle.IsOn, SetOn = v => { if (v != toggle.IsOn) Click(toggle, false); } };
                case MenuSlider slider:
                    return new HubFeature { NativeKind = FeatureKind.Slider, GetSlider = () => slider.Value, SetSlider = slider.SetValue, GetValue = () => ValuePart(slider.LabelText) };
                case MenuSimpleItem item when valueRow:
                    return new HubFeature { NativeKind = FeatureKind.Choice, GetValue = () => ValuePart(item.LabelText), Cycle = back => Click(item, back) };
                case MenuSimpleItem item:
                    return new HubFeature { NativeKind = FeatureKind.Action, Verb = "Run", GetValue = () => item.LabelText, Run = () => Click(item, false), RunBack = () => Click(item, true) };
                case MenuListItem info:
                    return new HubFeature { NativeKind = FeatureKind.Action, Verb = "Run", GetValue = () => info.DisplayValue(out _), Run = () => Click(info, false), RunBack = () => Click(info, true) };
                default:
                    return null;
            }
        }

        private static void Click(UIElement element, bool right)
        {
            var evt = new UIMouseEvent(element, Vector2.Zero);
            if (right) element.RightClick(evt);
            else element.LeftClick(evt);
        }

        /// <summary>The part of a classic label after its "Name:", which is the value.</summary>
        private static string ValuePart(string label)
        {
            int colon = (label ?? "").IndexOf(": ", StringComparison.Ordinal);
            return colon < 0 ? label : label.Substring(colon + 2);
        }
    }

    /// <summary>Every section, page, feature and search entry of the panel, built once.</summary>
    internal static class HubCatalog
    {
        private static CatalogBuilder _built;

        private static CatalogBuilder Built
        {
            get
            {
                if (_built == null)
                {
                    var b = new CatalogBuilder();
                    WorldContent.Build(b);
                    ClientContent.Build(b);
                    _built = b;
                }
                return _built;
            }
        }

        public static List<HubSection> Sections => Built.Sections;
        public static List<HubFind> Finds => Built.Finds;
        public static IEnumerable<HubFeature> Features => Sections.SelectMany(s => s.Features);

        public static HubSection Section(string id) => Sections.FirstOrDefault(s => s.Id == id);

        /// <summary>The feature with this id; null when there is none (an old favourite).</summary>
        public static HubFeature Find(string id) => Features.FirstOrDefault(f => f.Id == id);
    }
}
