/*
 * Replaces ReLogic's global Platform.Current with an instance whose services are built by
 * reflection from types inside ReLogic's assembly. Install maps the host OS to a platform type and
 * returns early if a ClientPlatform is already installed, or if the host is Linux and the current
 * platform is already Linux. Otherwise it builds the instance and writes it into Platform's public
 * static Current field. The constructor registers clipboard, path, window and a placeholder IME
 * service, and InitializeClientServices later replaces the IME service with the FNA one.
 */
using System;
using System.Reflection;
using ReLogic.OS;
using ReLogic.Localization.IME;

namespace IxbeLia.Core
{
    // Stands in for ReLogic's own Platform, taking the clipboard, path and
    // window services from ReLogic's Linux and OSX builds.
    public sealed class ClientPlatform : Platform
    {
        private static readonly Assembly ReLogicAssembly = typeof(Platform).Assembly;

        /// <summary>
        /// The folder argument only selects the PathService namespace. The clipboard always comes
        /// from the Linux build, and the window service comes from OSX only on OSX hosts, otherwise
        /// from Linux.
        /// </summary>
        private ClientPlatform(PlatformType type, string folder) : base(type)
        {
            RegisterService<IClipboard>((IClipboard)Make("ReLogic.OS.Linux.Clipboard"));
            RegisterService<IPathService>((IPathService)Make("ReLogic.OS." + folder + ".PathService"));
            RegisterService<IWindowService>((IWindowService)Make(type == PlatformType.OSX
                ? "ReLogic.OS.OSX.WindowService"
                : "ReLogic.OS.Linux.WindowService"));
            RegisterService<IImeService>((IImeService)Make("ReLogic.Localization.IME.UnsupportedPlatformIme"));
        }

        public override void InitializeClientServices(IntPtr windowHandle)
        {
            RegisterService<IImeService>((IImeService)Make("ReLogic.Localization.IME.FnaIme"));
        }

        public static void Install()
        {
            PlatformType type = HostOS.Kind == HostKind.Linux ? PlatformType.Linux
                : HostOS.Kind == HostKind.Mac ? PlatformType.OSX
                : PlatformType.Windows;
            // On Windows and Mac hosts the platform is replaced even when the current type already
            // matches.
            if (Platform.Current is ClientPlatform || (Platform.Current.Type == type && type == PlatformType.Linux))
                return;
            ClientPlatform platform = new ClientPlatform(
                type,
                type == PlatformType.OSX ? "OSX" :
                type == PlatformType.Linux ? "Linux" : "Windows");
            // Current is written through reflection as a public static field, and the check below
            // confirms the write took effect.
            typeof(Platform).GetField("Current", BindingFlags.Static | BindingFlags.Public)
                .SetValue(null, platform);
            if (!(Platform.Current is ClientPlatform))
                throw new InvalidOperationException("Could not set up the " + HostOS.Name + " platform");
        }

        private static object Make(string typeName)
        {
            // GetType is told to throw if the name is absent, and the true flag lets Activator use
            // a non-public constructor.
            return Activator.CreateInstance(ReLogicAssembly.GetType(typeName, true), true);
        }
    }
}
