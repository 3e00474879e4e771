/*
 * Shows open and save file dialogs by first calling nativefiledialog through Nfd. Fallback runs
 * only when that library cannot be loaded, which Nfd signals by returning null. Fallback builds a
 * command line for osascript on the Mac, or tries zenity and then kdialog elsewhere, and Capture
 * returns the program's trimmed standard output. Open splits that output into paths. Save keeps a
 * single path and adds a default extension when the name has none.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace IxbeLia.Core
{
    /// <summary>
    /// File dialogs for Linux and Mac. These ask the platform: nativefiledialog
    /// where it is available, then osascript on the Mac, or zenity and kdialog
    /// elsewhere.
    /// </summary>
    internal static class UnixDialogs
    {
        public static string[] Open(string title, FileFilter[] filters, bool multiple, string folder)
        {
            // Inside the native call, an empty array means the user cancelled and a non-empty
            // array holds the chosen paths.
            var native = Nfd(() =>
            {
                if (multiple)
                {
                    if (nativefiledialog.NFD_OpenDialogMultiple(NfdFilter(filters), folder, out var set)
                            != nativefiledialog.nfdresult_t.NFD_OKAY)
                        return new string[0];
                    // The path set must be freed once its paths are read, and the finally block
                    // frees it even if reading a path throws.
                    try
                    {
                        var count = (long)nativefiledialog.NFD_PathSet_GetCount(ref set);
                        var paths = new string[count];
                        for (long index = 0; index < count; index++)
                            paths[index] = nativefiledialog.NFD_PathSet_GetPath(ref set, (IntPtr)index);
                        return paths;
                    }
                    finally
                    {
                        nativefiledialog.NFD_PathSet_Free(ref set);
                    }
                }
                return nativefiledialog.NFD_OpenDialog(NfdFilter(filters), folder, out var path)
                    == nativefiledialog.nfdresult_t.NFD_OKAY
                    ? new[] { path }
                    : new string[0];
            });
            // A cancelled native dialog returns an empty array, not null, so the fallback runs
            // only when the native library is unavailable.
            if (native != null)
                return native;

            var output = Fallback(title, filters, multiple, folder, null, false);
            if (output == null)
                return null;
            // Paths are split on both separators: the Mac script ends each path with a newline,
            // zenity uses "|", and kdialog prints one path per line. For example,
            // "/a.png|/b.png\n" gives "/a.png" and "/b.png".
            return output.Split(new[] { '\n', '|' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(path => path.Trim()).Where(path => path.Length > 0).ToArray();
        }

        public static string Save(string title, string defaultName, FileFilter[] filters, string folder)
        {
            var native = Nfd(() => nativefiledialog.NFD_SaveDialog(
                NfdFilter(filters), folder, out var path) == nativefiledialog.nfdresult_t.NFD_OKAY
                ? new[] { path } : new string[0]);
            // FirstOrDefault on an empty native result gives null, so a cancelled native dialog
            // ends in the null return below.
            var chosen = native != null
                ? native.FirstOrDefault()
                : Fallback(title, filters, false, folder, defaultName, true)?.Trim();
            if (string.IsNullOrEmpty(chosen))
                return null;

            // For example, with filters PNG {png} and All files, "/home/u/shot" becomes
            // "/home/u/shot.png", while "shot.jpg" is kept as it is.
            var defaults = filters?.FirstOrDefault(f => !f.AllFiles);
            if (defaults != null && Path.GetExtension(chosen).Length == 0)
                chosen += "." + defaults.Extensions[0];
            return chosen;
        }

        /// <summary>
        /// Only errors from loading the native library become null; any other exception passes to
        /// the caller.
        /// </summary>
        private static string[] Nfd(Func<string[]> dialog)
        {
            try
            {
                return dialog();
            }
            catch (Exception e) when (e is DllNotFoundException
                                      || e is EntryPointNotFoundException
                                      || e is BadImageFormatException)
            {
                return null;
            }
        }

        private static string NfdFilter(FileFilter[] filters)
        {
            if (filters == null)
                return null;
            // For example, filters {png, jpg} and {gif} give "png,jpg;gif". All-files filters are
            // dropped, and null is returned when nothing is left.
            var extensions = string.Join(";", filters.Where(f => !f.AllFiles)
                .Select(f => string.Join(",", f.Extensions)));
            return extensions.Length > 0 ? extensions : null;
        }

        private static string Fallback(string title, FileFilter[] filters, bool multiple, string folder,
            string defaultName, bool save)
        {
            // This is the folder joined with the default name, and it is empty when both are null;
            // zenity receives it as --filename.
            string start = Path.Combine(folder ?? "", defaultName ?? "");

            if (HostOS.IsMac)
            {
                // The open script wraps the pick as a list, so one path and several paths are both
                // returned one per line.
                var script = save
                    ? $"POSIX path of (choose file name with prompt \"{Escape(title)}\" default name \"{Escape(defaultName ?? "")}\")"
                    : $"set picked to choose file with prompt \"{Escape(title)}\"" +
                      (multiple ? " with multiple selections allowed" : "") +
                      "\nset out to \"\"\nrepeat with f in (picked as list)\nset out to out & POSIX path of f & \"\\n\"\nend repeat\nreturn out";
                // A unique temp script file keeps concurrent dialogs apart, and it is deleted
                // whether osascript succeeds or not.
                var scriptFile = Path.Combine(Path.GetTempPath(),
                    "ixbelia-dialog-" + Guid.NewGuid().ToString("N") + ".applescript");
                try
                {
                    File.WriteAllText(scriptFile, script);
                    return Capture("osascript", "\"" + scriptFile + "\"");
                }
                finally
                {
                    try { File.Delete(scriptFile); }
                    catch { }
                }
            }

            var zenity = new StringBuilder($"--file-selection --title=\"{Escape(title)}\"");
            if (multiple)
                zenity.Append(" --multiple --separator=\"|\"");
            if (save)
                zenity.Append(" --save --confirm-overwrite");
            if (start.Length > 0)
                zenity.Append($" --filename=\"{Escape(start)}\"");
            foreach (var filter in filters ?? new FileFilter[0])
            {
                var patterns = filter.AllFiles ? "*" : string.Join(" ", filter.Extensions.Select(e => "*." + e));
                // Each filter becomes an argument such as --file-filter="Images | *.png *.jpg", or
                // "*" for an all-files filter.
                zenity.Append($" --file-filter=\"{Escape(filter.Name)} | {patterns}\"");
            }
            // Any null result goes on to kdialog, whether zenity is missing, exits non-zero or
            // prints nothing.
            var output = Capture("zenity", zenity.ToString());
            if (output != null)
                return output;

            // No zenity: fall back to KDE's dialog.
            var kdialog = (save ? "--getsavefilename " : multiple ? "--multiple --separate-output --getopenfilename " : "--getopenfilename ")
                + $"\"{Escape((folder ?? ".") + "/" + defaultName)}\"";
            // kdialog starts at the folder, or "." when there is none, joined by "/" to the
            // default name.
            return Capture("kdialog", kdialog);
        }

        private static string Escape(string text)
        {
            // Backslashes are escaped before quotes so the backslashes added for quotes are not
            // doubled; for example, a"b becomes a\"b.
            return (text ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Runs a program and returns its standard output, or null if the program
        /// is missing, exits with an error, or printed nothing.
        /// </summary>
        private static string Capture(string program, string arguments)
        {
            try
            {
                var start = new ProcessStartInfo(program, arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                using (var process = Process.Start(start))
                {
                    // Reading all output before WaitForExit keeps the child from blocking on a
                    // full pipe while it is being waited on.
                    var output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return process.ExitCode == 0 && output.Trim().Length > 0 ? output.Trim() : null;
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
