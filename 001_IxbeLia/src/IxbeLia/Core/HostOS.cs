/*
 * Works out once which of three host kinds the process runs on, and derives display names, a
 * platform tag, an HTTP decompression choice and total physical memory from it. Kind is filled by
 * Detect when the class is first touched, and every other property reads that cached value.
 * Windows, Linux and macOS are the only possible answers, and any non-Windows host not recognised
 * as macOS counts as Linux.
 */
using System;
using System.IO;
using System.Net;
using System.Diagnostics;

namespace IxbeLia.Core
{
    /// <summary>
    /// The operating system this process is running on.
    /// </summary>
    public static class HostOS
    {
        public static readonly HostKind Kind = Detect();

        public static bool IsWindows { get { return Kind == HostKind.Windows; } }
        public static bool IsLinux { get { return Kind == HostKind.Linux; } }
        public static bool IsMac { get { return Kind == HostKind.Mac; } }
        /// <summary>
        /// True for macOS as well as Linux, since it only tests for "not Windows".
        /// </summary>
        public static bool IsUnix { get { return Kind != HostKind.Windows; } }

        public static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

        public static string Name { get { return Kind == HostKind.Linux ? "Linux" : Kind == HostKind.Mac ? "macOS" : "Windows"; } }

        public static string Tag { get { return Kind == HostKind.Linux ? "linux" : Kind == HostKind.Mac ? "osx" : "windows"; } }

        /// <summary>
        /// Under Mono no automatic decompression is requested; elsewhere the handler unpacks both
        /// gzip and deflate responses.
        /// </summary>
        public static DecompressionMethods HttpDecompression { get { return IsMono ? DecompressionMethods.None : DecompressionMethods.GZip | DecompressionMethods.Deflate; } }

        /// <summary>The physical memory in bytes, or 0 when it cannot be read.</summary>
        public static long TotalMemory
        {
            get
            {
                try
                {
                    if (IsLinux)
                    {
                        // MemTotal is given in kibibytes. "MemTotal:  16318480 kB" loses its
                        // 9-character label, is trimmed and split at spaces, and 16318480 * 1024
                        // is returned.
                        foreach (var line in File.ReadAllLines("/proc/meminfo"))
                            if (line.StartsWith("MemTotal:", StringComparison.Ordinal))
                                return long.Parse(line.Substring(9).Trim().Split(' ')[0]) * 1024L;
                    }
                    else if (IsMac)
                    {
                        var info = new ProcessStartInfo("/usr/sbin/sysctl", "-n hw.memsize");
                        info.UseShellExecute = false;
                        info.RedirectStandardOutput = true;
                        info.CreateNoWindow = true;
                        using (var process = Process.Start(info))
                        {
                            // Output is read to the end before waiting, so the 3-second wait only
                            // has to cover process exit; sysctl prints the size in bytes.
                            var output = process.StandardOutput.ReadToEnd();
                            process.WaitForExit(3000);
                            return long.Parse(output.Trim());
                        }
                    }
                }
                catch { }
                // Windows hosts end here, as do a missing MemTotal line, a failed process start
                // and unparsable output.
                return 0;
            }
        }

        private static HostKind Detect()
        {
            var platform = Environment.OSVersion.Platform;
            if (platform == PlatformID.Win32NT || platform == PlatformID.Win32S ||
                platform == PlatformID.Win32Windows || platform == PlatformID.WinCE)
                return HostKind.Windows;
            // A platform id of Unix is still taken as macOS when the system version file exists.
            if (platform == PlatformID.MacOSX || File.Exists("/System/Library/CoreServices/SystemVersion.plist"))
                return HostKind.Mac;
            return HostKind.Linux;
        }
    }
}
