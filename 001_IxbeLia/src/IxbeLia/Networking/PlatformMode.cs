using IxbeLia.Core;
using Terraria;

namespace IxbeLia.Networking
{
	/// <summary>The shape of a platform's icon in the picker.</summary>
	public enum PlatformLook
	{
		Monitor,
		Phone,
		Handheld,
	}

	/// <summary>One platform the client can present itself as: its id, its name and its icon's colors.</summary>
	public sealed class PlatformChoice
	{
		public PlatformUser.Platform Id;
		public string Name;
		/// <summary>0xRRGGBB of the icon's body and of its screen.</summary>
		public uint Body;
		public uint Accent;
		public PlatformLook Look;
		public string Description;
	}

	/// <summary>
	/// "Play as": the platform this client tells servers it plays on. Chosen on the main menu, kept in
	/// the settings; the choice goes out with the next connection.
	/// </summary>
	public static class PlatformMode
	{
		public static readonly PlatformChoice[] Choices =
		{
			new PlatformChoice { Id = PlatformUser.Platform.Steam, Name = "PC", Body = 0x3A4A6A, Accent = 0x4FA3E0, Look = PlatformLook.Monitor, Description = "A computer: what this client is." },
			new PlatformChoice { Id = PlatformUser.Platform.Unknown_Mobile, Name = "Phone", Body = 0x2E2E38, Accent = 0x7CD67C, Look = PlatformLook.Phone, Description = "A phone or a tablet." },
			new PlatformChoice { Id = PlatformUser.Platform.Nintendo, Name = "Switch", Body = 0xD84040, Accent = 0x40B8E0, Look = PlatformLook.Handheld, Description = "A Nintendo console." },
			new PlatformChoice { Id = PlatformUser.Platform.Unknown_Console, Name = "Console", Body = 0x505860, Accent = 0xE0E0E0, Look = PlatformLook.Handheld, Description = "Any other console." },
		};

		[Setting("PlayAsPlatform")] public static PlatformUser.Platform Current = PlatformUser.Platform.Steam;

		/// <summary>Only on the main menu, not connected to a server.</summary>
		public static bool CanChange => Main.gameMenu && Main.netMode == 0;

		public static PlatformChoice Find(PlatformUser.Platform id)
		{
			foreach (PlatformChoice choice in Choices)
				if (choice.Id == id)
					return choice;
			return Choices[0];
		}

		/// <summary>Plays as <paramref name="id"/> from the next connection on.</summary>
		public static void Choose(PlatformUser.Platform id)
		{
			if (!CanChange)
				return;
			Current = Find(id).Id;
			ClientSettings.Save();
			ClientChat.Info("You play as " + Find(id).Name + " from the next server you join.");
		}

		public static string Tooltip(PlatformChoice choice) =>
			choice.Description + (choice.Id == Current ? "\nYou play as this now." : "\nClick to play as this.");
	}
}
