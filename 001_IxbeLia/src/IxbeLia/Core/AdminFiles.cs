using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace IxbeLia.Core
{
    /// <summary>
    /// File work in a folder only an administrator may change (a game folder under Program Files):
    /// the steps are written as command lines and run together as one elevated script, so Windows asks
    /// once. Elevation is a Windows thing; elsewhere <see cref="Run"/> refuses.
    /// </summary>
    public static class AdminFiles
    {
        /// <summary>Whether this process may create files in the folder itself.</summary>
        public static bool CanWrite(string folder)
        {
            try
            {
                string probe = Path.Combine(folder, ".isawrite-" + Guid.NewGuid().ToString("N"));
                using (File.Create(probe, 1, FileOptions.DeleteOnClose)) { }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>The command that copies a file over another.</summary>
        public static string Copy(string from, string to) => "copy /y \"" + from + "\" \"" + to + "\"";

        /// <summary>The command that moves an existing file aside to <paramref name="aside"/>, replacing what was there.</summary>
        public static string Replace(string file, string aside) => "if exist \"" + file + "\" move /y \"" + file + "\" \"" + aside + "\"";

        /// <summary>
        /// Runs the commands in order as an administrator and waits for them; false when one fails, the
        /// prompt is refused, or this is not Windows.
        /// </summary>
        public static bool Run(IEnumerable<string> commands)
        {
            if (!HostOS.IsWindows)
                return false;
            string script = Path.Combine(Path.GetTempPath(), "IxbeLia-admin-" + Guid.NewGuid().ToString("N") + ".cmd");
            try
            {
                var lines = new List<string> { "@echo off" };
                foreach (string command in commands)
                {
                    lines.Add(command);
                    lines.Add("if errorlevel 1 exit /b 1");
                }
                lines.Add("exit /b 0");
                File.WriteAllLines(script, lines);
                var info = new ProcessStartInfo("cmd.exe", "/c \"" + script + "\"")
                {
                    Verb = "runas",
                    UseShellExecute = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                using (Process process = Process.Start(info))
                {
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch (Win32Exception)
            {
                // The user said no to the elevation prompt.
                return false;
            }
            finally
            {
                try { File.Delete(script); } catch { }
            }
        }
    }
}
