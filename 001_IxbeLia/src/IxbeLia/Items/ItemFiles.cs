using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeLia.Core;
using IxbeLia.Languages;
using Newtonsoft.Json;
using Terraria;

namespace IxbeLia.Items
{
    /// <summary>
    /// Moving weapons between machines as ordinary files: designs save as one pack
    /// with the extension <c>.isaitem</c>. The JSON is the weapon's own fields under
    /// their own names, so a file can be read in a text editor or written by hand.
    /// <br/>
    /// Import takes any number of files at once. What comes back goes into
    /// <see cref="ItemLibrary"/>.
    /// </summary>
    public static partial class ItemFiles
    {
        public const string Extension = ".isaitem";

        private sealed class Pack
        {
            public string Format = "IxbeLia items";
            public int Version = 1;
            public List<ItemDesign> Items = new List<ItemDesign>();
        }

        public static void Export(IList<ItemDesign> designs, string suggestedName)
        {
            if (designs == null || designs.Count == 0 || _dialogOpen) return;
            // Copies taken now so edits made while the dialog is open don't end up in the file.
            List<ItemDesign> copies = designs.Select(d => d.Copy()).ToList();
            string base0 = Safe(suggestedName);
            SaveDialog("Export IxbeLia items", new[] { new FileFilter("IxbeLia items (*.isaitem)", Extension) },
                base0 + Extension, Environment.GetFolderPath(Environment.SpecialFolder.Desktop), path =>
                {
                    File.WriteAllText(path, JsonConvert.SerializeObject(new Pack { Items = copies }, Formatting.Indented), new System.Text.UTF8Encoding(false));
                    return () => ClientChat.Info(L10n.F("Exported {0} items to {1}", copies.Count, Path.GetFileName(path)));
                });
        }

        public static void Import(Action<ItemDesign> added = null)
        {
            if (_dialogOpen) return;
            OpenDialog("Import IxbeLia items", new[]
            {
                new FileFilter("IxbeLia items (*.isaitem, *.json)", Extension, ".json"),
                new FileFilter("All files", "*")
            }, true, Environment.GetFolderPath(Environment.SpecialFolder.Desktop), files =>
            {
                List<ItemDesign> found = new List<ItemDesign>();
                int bad = 0;
                foreach (string path in files)
                {
                    try { found.AddRange(Read(File.ReadAllText(path))); }
                    catch (Exception e) { bad++; ClientLog.LogException(e); }
                }
                return () =>
                {
                    ItemDesign first = null;
                    foreach (ItemDesign design in found)
                    {
                        ItemLibrary.Save(design);
                        first = design;
                    }
                    if (first != null && added != null) added(first);
                    if (found.Count > 0) ClientChat.Info(L10n.F("Imported {0} items into My Items.", found.Count));
                    if (bad > 0 || found.Count == 0) ClientChat.Error(L10n.T("Some files had no IxbeLia items in them."));
                };
            });
        }

        private static bool _dialogOpen;

        /// <summary>
        /// What every export and import runs through: the dialog once, and whatever the
        /// picker handed back. Cancel clears the flag and does nothing else.
        /// </summary>
        internal static void SaveDialog(string title, FileFilter[] filters, string fileName, string folder, Func<string, Action> write)
        {
            _dialogOpen = true;
            Desktop.SaveFile(title, fileName, filters, folder, path =>
            {
                _dialogOpen = false;
                if (path == null) return;
                Finish(() => write(path));
            });
        }

        internal static void OpenDialog(string title, FileFilter[] filters, bool multiple, string folder, Func<string[], Action> read)
        {
            _dialogOpen = true;
            Desktop.OpenFiles(title, filters, multiple, folder, files =>
            {
                _dialogOpen = false;
                if (files == null) return;
                Finish(() => read(files));
            });
        }

        /// <summary>
        /// Runs the work for a dialog answer and then what it hands back. A failure is
        /// logged and reported in chat instead.
        /// </summary>
        private static void Finish(Func<Action> work)
        {
            Action done;
            try { done = work(); }
            catch (Exception e) { ClientLog.LogException(e); string message = e.Message; done = () => ClientChat.Error(L10n.F("Could not do it: {0}", message)); }
            if (done != null) done();
        }

        private static string Safe(string name)
        {
            name = string.IsNullOrWhiteSpace(name) ? "IxbeLia items" : name.Trim();
            foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name.Length > 60 ? name.Substring(0, 60) : name;
        }
    }
}
