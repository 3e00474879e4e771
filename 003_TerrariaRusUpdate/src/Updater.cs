/*
 * Downloads localization files from baseURL through one shared WebClient. InstallRus shows the
 * progress window and runs FullUpdate on a worker thread. FullUpdate gets the file list from
 * version.json and starts one asynchronous download at a time. The WebClient callbacks report
 * progress and remove finished names from currentFiles, and FullUpdate waits until that list is
 * empty. RegisterEvents must run before InstallRus because it wires the callbacks and creates
 * progressForm. UpdateClient is the separate command-line path: it waits for the local Terraria to
 * exit, replaces Terraria.exe and restarts it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace TerrariaRusUpdate
{
    public static class Updater
    {
        // The environment variable TERRARIARUS_UPDATE_URL, when set, points the updater at another server.
        public static string baseURL = Environment.GetEnvironmentVariable("TERRARIARUS_UPDATE_URL") ?? "https://updates.example/files/terraria/";
        /// <summary>
        /// A WebClient runs only one operation at a time, which is why FullUpdate polls IsBusy
        /// before each new download.
        /// </summary>
        static WebClient client = new WebClient();

        static Thread thread;
        /// <summary>
        /// Queue of names whose downloads have started. FullUpdate appends to it,
        /// DownloadFileCallback removes the head on the progress form's thread, and CancelUpdate
        /// replaces it with an empty list.
        /// </summary>
        static List<string> currentFiles = new List<string>();
        /// <summary>
        /// Set by CancelUpdate and reset by InstallRus; FullUpdate reads it to skip the remaining
        /// files.
        /// </summary>
        static bool cancel = false;
        /// <summary>
        /// Set by DownloadFileCallback when a download ends with an error; it suppresses the
        /// success message.
        /// </summary>
        static bool downloadFailed = false;
        static ProgressForm progressForm;

        public static void UpdateClient(string clientType)
        {
            // Any other value, null included, falls back to Steam.
            if (clientType != "GOG" && clientType != "Steam")
                clientType = "Steam";
            List<Process> terrariaBeforeUpdate;
            // Polls every 100 ms until no Terraria process runs from the same folder as the local
            // Terraria.exe, so that the file can be overwritten. Processes from other installs are
            // ignored.
            do
            {
                Thread.Sleep(100);
                terrariaBeforeUpdate = new List<Process>();
                foreach (Process process in Process.GetProcessesByName("Terraria"))
                    if (new FileInfo(process.Modules[0].FileName).Directory.FullName == new FileInfo("Terraria.exe").Directory.FullName)
                        terrariaBeforeUpdate.Add(process);
            } while (terrariaBeforeUpdate.Count > 0);

            try
            {
                // Synchronous download. If it fails, the error is reported, but the game is still
                // started afterwards.
                client.DownloadFile(baseURL + "last/" + clientType + "/Terraria.exe", "Terraria.exe");
                MessageBox.Show("Русификатор обновлён.");
            }
            catch(Exception e)
            {
                Program.DisplayException(e);
            }
            Process.Start("Terraria.exe");
        }

        public static void RegisterEvents()
        {
            client.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadFileCallback);
            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressCallback);
            progressForm = new ProgressForm();
            progressForm.Hide();
        }
        /// <summary>
        /// Disables the main form and shows progress on the calling thread, then runs the work on a
        /// new thread so that window stays responsive. FullUpdate enables the form again when it
        /// finishes.
        /// </summary>
        public static void InstallRus(string ver, string targetVer, string clientType, bool updateServer)
        {
            cancel = false;
            UpdateForm.instance.Enabled = false;
            downloadFailed = false;
            progressForm.Show();
            thread = new Thread(() => {
                FullUpdate(ver, targetVer, clientType, updateServer);
            });
            thread.Start();
        }

        static void FullUpdate(string ver, string targetVer, string clientType, bool updateServer)
        {
            if (clientType != "Server" & updateServer)
                updateServer = true;
            try
            {
                // A non-empty version means downloadFiles lists paths relative to the game folder;
                // otherwise error may carry the server's message.
                VersionInfo versionInfo = JsonConvert.DeserializeObject<VersionInfo>(client.DownloadString(baseURL + "version.json?from=FullUpdate&clientType=" + clientType + "&clientVersion=" + ver + "&targetVersion=" + targetVer + "&updateServer=" + updateServer));
                if (!string.IsNullOrEmpty(versionInfo.version))
                {
                    if(versionInfo.downloadFiles.Length > 0)
                    {
                        foreach(var file in versionInfo.downloadFiles)
                        {
                            // Waits for the previous download to finish, so files are fetched one
                            // after another on the shared client.
                            while (client.IsBusy)
                                Thread.Sleep(50);
                            // After a cancel, the remaining files are skipped, but the loop still
                            // runs to its end.
                            if (!cancel)
                                try
                                {
                                    // Checks the path before any directory is created, so a listed
                                    // file cannot make folders outside the game folder.
                                    if (!IsInsideBaseFolder(file))
                                        throw new IOException("File path is outside the game folder: " + file);
                                    if (!Directory.Exists(new FileInfo(file).Directory.FullName))
                                        Directory.CreateDirectory(new FileInfo(file).Directory.FullName);
                                    // The name is queued before the download starts, so the
                                    // callbacks find it at the head of currentFiles. For example,
                                    // with targetVer 1.1, Steam and file Content/x.xnb, the file
                                    // is fetched from baseURL + versions/1.1/Steam/Content/x.xnb
                                    // and saved to Content/x.xnb.
                                    currentFiles.Add(file);
                                    client.DownloadFileAsync(new Uri(baseURL + "versions/" + targetVer + "/" + clientType + "/" + file), file);
                                }
                                catch (Exception e)
                                {
                                    // Failures to start downloading the two executables get a
                                    // short message; other files show the full exception.
                                    if(file == "TerrariaServer.exe")
                                    {
                                        MessageBox.Show("Не удалось обновить сервер!");
                                    }else if(file == "Terraria.exe")
                                    {
                                        MessageBox.Show("Не удалось обновить клиент!");
                                    }
                                    else
                                    {
                                        Program.DisplayException(e);
                                    }
                                }
                        }
                    }
                    while (client.IsBusy) // the last file is still downloading
                        Thread.Sleep(50);
                    while (currentFiles.Count > 0) // its completion has not run yet
                        Thread.Sleep(50);
                    // A failed download has already shown its error in the callback, so no summary
                    // is shown in that case.
                    if (!cancel && !downloadFailed)
                        MessageBox.Show("Русификатор обновлён.");
                    else if (cancel)
                        MessageBox.Show("Обновление отменено.");
                }
                else if (!string.IsNullOrEmpty(versionInfo.error))
                {
                    MessageBox.Show("Ошибка: " + versionInfo.error);
                }
                else
                {
                    MessageBox.Show("Не удалось проверить обновления!");
                }
            }catch(Exception e)
            {
                Program.DisplayException(e);
            }
            // Runs whatever the outcome, including after a caught exception. Controls are touched
            // through Invoke because this code runs on the worker thread.
            progressForm.Invoke(new MethodInvoker(() =>
            {
                progressForm.Hide();
            }));
            UpdateForm.instance.Invoke(new MethodInvoker(() =>
            {
                UpdateForm.instance.Enabled = true;
            }));
        }

        /// <summary>
        /// Accepts only a non-empty relative path whose full form lies under the current directory.
        /// baseDir ends with a separator, so C:\Game2\x does not pass as being inside C:\Game, and
        /// ..\x resolves outside and is rejected. The comparison ignores case, as Windows paths do.
        /// </summary>
        private static bool IsInsideBaseFolder(string file)
        {
            if (string.IsNullOrEmpty(file) || Path.IsPathRooted(file))
                return false;
            string baseDir = Path.GetFullPath(".").TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(file);
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// With async set, it calls itself with false on a new thread. The synchronous branch
        /// passes the parsed Versions to UpdateForm.SetVersions on the form's thread. Network
        /// errors are shown and logged.
        /// </summary>
        public static void GetLastVersions(string clientType, string clientVersion, bool async = true)
        {
            if(async)
            {
                thread = new Thread(() =>
                {
                    GetLastVersions(clientType, clientVersion, false);
                });
                thread.Start();
            }else
            {
                try
                {
                    string versJson = client.DownloadString(baseURL + "version.json?from=TerrariaRusUpdate&clientType=" + clientType + "&clientVersion=" + clientVersion);
                    Versions vers = JsonConvert.DeserializeObject<Versions>(versJson);
                    UpdateForm.instance.Invoke(new MethodInvoker(() =>
                    {
                        UpdateForm.instance.SetVersions(vers);
                    }));
                }catch(WebException e)
                {
                    MessageBox.Show("Ошибка при получении версий.");
                    Program.DisplayException(e);
                }
            }
        }

        /// <summary>
        /// Marshals the progress update onto the progress form's thread, where currentFiles is also
        /// changed.
        /// </summary>
        public static void DownloadProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            progressForm.Invoke(new MethodInvoker(() =>
            {
                // Progress events run on the thread pool and may come after the file's completion.
                if (currentFiles.Count > 0)
                    ProgressForm.instance.ProgressChanged(e.ProgressPercentage, currentFiles[0]);
            }));
        }
        public static void DownloadFileCallback(object sender, AsyncCompletedEventArgs e)
        {
            // A cancelled download does not count as a failure.
            if (e.Error != null && !e.Cancelled)
            {
                downloadFailed = true;
                Program.DisplayException(e.Error);
            }
            progressForm.Invoke(new MethodInvoker(() =>
            {
                if (currentFiles.Count == 0)
                    return; // cancelled: CancelUpdate has emptied the list
                // Marks the head file complete and removes it from the queue. This is what lets
                // FullUpdate's wait on currentFiles end.
                ProgressForm.instance.ProgressChanged(100, currentFiles[0]);
                currentFiles.RemoveAt(0);
            }));
        }

        /// <summary>
        /// Sets cancel first so FullUpdate skips the remaining files, then stops the running
        /// download. Emptying the queue ends FullUpdate's wait without waiting for the callbacks.
        /// </summary>
        public static void CancelUpdate()
        {
            cancel = true;
            client.CancelAsync();
            currentFiles = new List<string>();
        }
    }
}
