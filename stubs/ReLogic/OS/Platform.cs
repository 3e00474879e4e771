// Stand-in for ReLogic's platform layer: the running platform, and the services (clipboard,
// paths, window, IME) registered with it and fetched by their interface.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ReLogic.Localization.IME;

namespace ReLogic.OS
{
	public enum PlatformType { Windows, Linux, OSX }

	public interface IClipboard
	{
		/// <summary>The text on one line: line breaks are left out.</summary>
		string Value { get; set; }
		string MultiLineValue { get; }
	}

	public interface IPathService
	{
		string GetStoragePath(string subfolder);
		void OpenURL(string url);
	}

	public interface IWindowService
	{
	}

	public abstract class Platform
	{
		/// <summary>A public field: a host may put its own platform in place.</summary>
		public static Platform Current = new HostPlatform(Detect());

		private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

		protected Platform(PlatformType type) { Type = type; }

		public PlatformType Type { get; }

		public static T Get<T>() where T : class => Current.services.TryGetValue(typeof(T), out object service) ? (T)service : null;

		protected void RegisterService<T>(T service) where T : class => services[typeof(T)] = service;

		/// <summary>Called once the game window exists.</summary>
		public abstract void InitializeClientServices(IntPtr windowHandle);

		private static PlatformType Detect() =>
			RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? PlatformType.Windows
			: RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? PlatformType.OSX : PlatformType.Linux;

		/// <summary>The platform the program starts on, with that system's services.</summary>
		private sealed class HostPlatform : Platform
		{
			public HostPlatform(PlatformType type) : base(type)
			{
				RegisterService<IClipboard>(new Linux.Clipboard());
				RegisterService<IPathService>(type == PlatformType.Windows ? new Windows.PathService() : type == PlatformType.OSX ? new OSX.PathService() : (IPathService)new Linux.PathService());
				RegisterService<IWindowService>(type == PlatformType.OSX ? new OSX.WindowService() : (IWindowService)new Linux.WindowService());
				RegisterService<IImeService>(new UnsupportedPlatformIme());
			}

			public override void InitializeClientServices(IntPtr windowHandle) => RegisterService<IImeService>(new FnaIme());
		}
	}
}
