using System;

namespace IxbeLia.Core
{
    /// <summary>
    /// The client's name and version, read from the program's own version number: major.minor.build is
    /// the version the update server compares, the fourth part is the hotfix of that version.
    /// </summary>
    public static class ClientInfo
    {
        private static readonly Version AssemblyVersion = typeof(ClientInfo).Assembly.GetName().Version ?? new Version(1, 0, 0, 0);

        /// <summary>For example "1.4.2".</summary>
        public static string BaseVersion => AssemblyVersion.Major + "." + AssemblyVersion.Minor + "." + Math.Max(0, AssemblyVersion.Build);

        public static int Hotfix => Math.Max(0, AssemblyVersion.Revision);

        /// <summary>For example "1.4.2" or "1.4.2 hotfix 3".</summary>
        public static string FullVersion => FormatVersion(BaseVersion, Hotfix);

        /// <summary>For example "IxbeLia v1.4.2".</summary>
        public static string DisplayName => "IxbeLia v" + FullVersion;

        /// <summary>A version as people read it: the hotfix is named only when there is one.</summary>
        public static string FormatVersion(string version, int hotfix) =>
            (version ?? "?") + (hotfix > 0 ? " hotfix " + hotfix : "");
    }
}
