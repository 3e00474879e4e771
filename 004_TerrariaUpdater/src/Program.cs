/*
 * Closes any running Terraria processes, reads a text manifest from a server and compares the
 * value between its VER tags with the built-in version string. On a mismatch it saves a log file
 * named by the manifest into the working directory, prints the manifest's TEXT block and starts an
 * asynchronous download of the new executable. When that download completes, the handler replaces
 * Terraria.exe, keeps the previous copy as Terraria_old.exe, starts the game and exits. On a match
 * it only starts the existing game, and Main keeps the process alive while a download runs.
 */
using System;

using System.IO;

using System.Net;

using System.Diagnostics;


using System.ComponentModel;

using System.Text.RegularExpressions;



namespace TerrariaUpdater

{
    class Program

    {

        /// <summary>
        /// Compared with the manifest's VER value by exact string equality, so any difference, not
        /// only a newer version, starts an update.
        /// </summary>
        public static string ver = "1.3.0.6 Рус RC12";

        /// <summary>
        /// Set before the download starts and cleared first in the completion handler, so a late
        /// progress event cannot overwrite the final status line.
        /// </summary>
        public static Boolean in_work = false;



        [STAThread]

        static void Main(string[] args)

        {

            try

            {

                // Terraria.exe is later renamed and replaced, which needs that no running process
                // still holds the file.
                Process[] processes = Process.GetProcessesByName("Terraria");

                foreach (Process process in processes)

                {

                    process.Kill();

                }



                Console.Title = "Террария. Автообновление";

                Console.CursorVisible = false;

                try { Console.WindowHeight = 20; } catch (NotSupportedException) { } // a terminal under Mono keeps its own height



                in_work = true;

                // False means no update was needed and the game was started if it exists; true
                // means the asynchronous download is running and only its events will end the
                // process.
                if (!GetVersion())
                    return;



                // Keeps Main from returning, because Environment.Exit in the completion handler is
                // what ends the program.
                while (true)

                {

                    Console.ReadKey(true);

                }

            }

            catch

            {

                Console.Clear();

                Console.WriteLine("Ошибка обнонвления...");

                Console.ReadKey(true);

            }

        }



        static bool GetVersion()

        {

            WebClient client = new WebClient();

            client.Proxy = new WebProxy();

            // The environment variable TERRARIA_UPDATER_URL, when set, points the updater at another server.

            string text = client.DownloadString(new Uri(Environment.GetEnvironmentVariable("TERRARIA_UPDATER_URL") ?? "https://updates.example/updater.txt?dl=1"));

            // The lookarounds return only the text between the tags; a missing tag gives an empty
            // string, which differs from ver and so starts an update.
            string version = Regex.Match(text, @"(?<=<VER>).*?(?=</VER>)").Value;

            if (version != ver)

            {

                // The manifest's log file name passes through ResolveLocalPath, so a name leading
                // outside the working directory throws and reaches Main's catch.
                client.DownloadFile(Regex.Match(text, @"(?<=<LINKLOG>).*?(?=</LINKLOG>)").Value, ResolveLocalPath(Regex.Match(text, @"(?<=<LOGNAME>).*?(?=</LOGNAME>)").Value));

                Console.WriteLine("");

                Console.WriteLine("");

                // [\s\S] lets the message span several lines, unlike the single-line dot patterns
                // used for the other tags.
                Console.WriteLine(Regex.Match(text, @"(?<=<TEXT>)[\s\S]*?(?=</TEXT>)").Value);

                client.DownloadProgressChanged += new DownloadProgressChangedEventHandler((object s, DownloadProgressChangedEventArgs e) =>

                {

                    if (in_work)

                    {

                        // Writing spaces first blanks the old status so a shorter line leaves no
                        // leftover characters.
                        Console.SetCursorPosition(0, 0);

                        Console.Write("                                                                              ");

                        Console.SetCursorPosition(0, 0);

                        Console.Write("Обновление: " + e.ProgressPercentage + "%");

                    }

                });

                client.DownloadFileCompleted += new AsyncCompletedEventHandler((object s, AsyncCompletedEventArgs e) =>

                {

                    in_work = false;

                    if (e.Error != null || e.Cancelled)
                    {
                        Console.Clear();
                        Console.WriteLine("Ошибка обнонвления...");
                        // On failure the partial download is removed and the current game is
                        // started unchanged.
                        if (File.Exists("Terraria_new.exe")) File.Delete("Terraria_new.exe");
                        if (File.Exists("Terraria.exe")) Process.Start("Terraria.exe");
                        Environment.Exit(1);
                    }

                    Console.SetCursorPosition(0, 0);

                    Console.Write("                                                                              ");

                    Console.SetCursorPosition(0, 0);

                    Console.Write("Обновление: 100% Готово...");

                    // The old backup is deleted first because File.Move throws when the
                    // destination already exists.
                    if (File.Exists("Terraria_old.exe")) File.Delete("Terraria_old.exe");

                    if (File.Exists("Terraria.exe")) File.Move("Terraria.exe", "Terraria_old.exe");

                    File.Move("Terraria_new.exe", "Terraria.exe");

                    Process.Start("Terraria.exe");

                    Environment.Exit(0);

                });

                // Both handlers are attached before this call so no progress or completion event
                // is missed.
                client.DownloadFileAsync(new Uri(Regex.Match(text, @"(?<=<LINKEXE>).*?(?=</LINKEXE>)").Value), "Terraria_new.exe");

            }
            else
            {
                if (File.Exists("Terraria.exe")) Process.Start("Terraria.exe");
                return false;
            }
            return true;

        }



        private static string ResolveLocalPath(string name)

        {

            string baseDir = Path.GetFullPath(Directory.GetCurrentDirectory());

            // The trailing separator stops StartsWith from accepting a sibling folder, such as
            // C:\game2 for base C:\game.
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))

                baseDir += Path.DirectorySeparatorChar;

            string full = Path.GetFullPath(Path.Combine(baseDir, name));

            // For base C:\game\ and name ..\x the full path is C:\x, which fails this check and
            // throws.
            if (!full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))

                throw new InvalidOperationException("Invalid file name: " + name);

            return full;

        }

    }

}
