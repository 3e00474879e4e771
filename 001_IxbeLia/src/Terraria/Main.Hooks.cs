using IxbeLia.Core;

namespace Terraria
{
	// The client's side of the game's hook points: each leads to the client's one per-frame entry.
	public partial class Main
	{
		static partial void OnClientStart() => ClientLifecycle.Start();

		static partial void OnClientUpdate() => ClientLifecycle.Update();

		static partial void OnClientDrawMenu() => ClientLifecycle.DrawMenu();

		static partial void OnClientDrawInGame() => ClientLifecycle.DrawInGame();

		static partial void OnBeforeGameDraw() => IxbeLia.Plugins.PluginHost.BeforeGameDraw();

		static partial void OnChatSubmit(string text, ref bool handled) => handled = ClientLifecycle.SubmitChat(text);

		static partial void OnEnterWorld() => ClientLifecycle.EnterWorld();

		static partial void OnContentSources(System.Collections.Generic.List<ReLogic.Content.Sources.IContentSource> sources, string contentDirectory) =>
			sources.AddRange(ClientLifecycle.ContentSources(contentDirectory));

		static partial void OnDrawCursor()
		{
			if (cursorOverride == IxbeLia.Misc.Wiki.WikiCursorId)
				IxbeLia.Misc.Wiki.DrawWikiCursor(spriteBatch);
		}
	}

	public partial class WorldGen
	{
		static partial void OnLeaveWorld() => ClientLifecycle.LeaveWorld();
	}

	// The game's sends: the hello names the release of the protocol chosen, and what that protocol can't carry stays back.
	public static partial class NetMessage
	{
		static partial void OnHelloRelease(ref int release) => release = IxbeLia.Networking.NetworkVersion.Release;

		static partial void OnSendData(int msgType, int number, float number2, float number3, float number4, ref bool blocked)
		{
			blocked = !IxbeLia.Networking.NetworkVersion.AllowSend(msgType, number, number2, number3, number4);
			if (blocked)
				return;
			// Your strikes that go out (an NPC struck, a player hurt) are what the Pixies go after.
			if (msgType == 28)
				IxbeLia.MultiClient.BotSets.NoteStrike(number);
			else if (msgType == 117)
				IxbeLia.MultiClient.BotSets.NotePlayerStrike(number);
		}
	}

	// The world's update and draw: the zoom's lower bound, the NPCs left out of the draw.
	public partial class Main
	{
		static partial void OnZoomClamp(ref float minimum) => minimum = IxbeLia.Rendering.Zoom.Min;

		static partial void OnDrawNPC(NPC npc, ref bool hidden) => hidden |= IxbeLia.Rendering.WorldView.HideNPC(npc);
	}

	// The player's update: the auto clicker's controls, and the pixie's flight around the collision.
	public partial class Player
	{
		static partial void OnUpdateControls(Player player) => IxbeLia.Gameplay.AutoClicker.Apply(player);

		static partial void OnBeforeCollision(Player player) => IxbeLia.Movement.PixieMode.BeforeCollision(player);

		static partial void OnAfterCollision(Player player) => IxbeLia.Movement.PixieMode.AfterCollision(player);
	}

	public partial class Projectile
	{
		// A box tested for hits that is not the projectile's own hitbox is one of its extra hitboxes.
		static partial void OnDamageHitbox(Projectile projectile, Microsoft.Xna.Framework.Rectangle hitbox)
		{
			if (hitbox != projectile.Hitbox)
				IxbeLia.Rendering.Hitboxes.RecordExtraProjectileHitbox(hitbox);
		}
	}

	public partial class Dust
	{
		static partial void OnNewDust(ref bool blocked) => blocked |= IxbeLia.Rendering.AntiLag.SkipDust();
	}

	public static partial class Lighting
	{
		static partial void OnGetColor(int x, int y, ref Microsoft.Xna.Framework.Color color) => color = IxbeLia.Rendering.FullbrightLighting.Apply(color);
	}

	// The inventory draw: spectating with inventory, the HUD shows the spectated player's items.
	public partial class Main
	{
		static IxbeLia.Community.Spectate.HudSwap spectatedHud;

		static partial void OnBeginDrawInventory() => IxbeLia.Community.Spectate.BeginSpectatedHud(out spectatedHud);

		static partial void OnEndDrawInventory() => IxbeLia.Community.Spectate.EndSpectatedHud(ref spectatedHud);
	}

	// The mouse-over: the hovered item's name and tooltip lines, the text of the NPC, dropped item and block under the cursor.
	public partial class Main
	{
		static partial void OnItemTooltipLines(Item item, string[] lines, Microsoft.Xna.Framework.Color[] colors, ref int count)
		{
			lines[0] += IxbeLia.Rendering.InfoOverlays.IdSuffix(item.type);
			IxbeLia.Items.ItemTooltip.Add(item, lines, colors, ref count);
			IxbeLia.Rendering.InfoOverlays.AddExtraItemInfoLines(item, lines, ref count);
		}

		static partial void OnNPCMouseText(NPC npc, ref string text) =>
			text += IxbeLia.Rendering.InfoOverlays.IdSuffix(npc.netID) + (IxbeLia.Rendering.InfoOverlays.SeeNpcData ? IxbeLia.Rendering.InfoOverlays.NpcDataString(npc) : "");

		// "Who they are reserved for": the player's name after the item's.
		static partial void OnItemMouseText(WorldItem item, ref string text) =>
			text += IxbeLia.Rendering.InfoOverlays.ShowItemOwner && item.playerIndexTheItemIsReservedFor < maxPlayers ? " (" + player[item.playerIndexTheItemIsReservedFor].name + ")" : "";

		static partial void OnTileMouseText(Tile tile, ref string text)
		{
			IxbeLia.Menu.MenuState.CustomTextOverride = IxbeLia.Rendering.InfoOverlays.SeeTileData ? IxbeLia.Rendering.InfoOverlays.TileDataString(tile) : "";
			if (IxbeLia.Menu.MenuState.CustomMouseText)
				text = IxbeLia.Menu.MenuState.CustomTextOverride;
		}
	}

	// The items: changed items kept beside the character file, the custom items' own defaults, the id an item is sent as.
	public partial class Player
	{
		static partial void OnPlayerSaved(IO.PlayerFileData playerFile) => IxbeLia.Items.ItemKeeper.SaveSidecar(playerFile.Path, playerFile.Player, playerFile.IsCloudSave);

		static partial void OnPlayerLoaded(IO.PlayerFileData playerFile) => IxbeLia.Items.ItemKeeper.LoadSidecar(playerFile.Path, playerFile.Player, playerFile.IsCloudSave);
	}

	public partial class Item
	{
		static partial void OnSetDefaults(Item item) => IxbeLia.Gameplay.LegacyItems.SetDefaults(item);
	}

	public static partial class NetMessage
	{
		static partial void OnItemNetId(Item item, ref int netId) => netId = IxbeLia.Items.ItemNet.Id(item);
	}
}

namespace Terraria.UI
{
	// The inventory slots: the wiki lookup on hover and click, the Journey marker on the slot.
	public partial class ItemSlot
	{
		static partial void OnMouseHover(Item[] inv, int context, int slot) => IxbeLia.Misc.Wiki.TryWikiHover(inv[slot]);

		static partial void OnLeftClick(Item[] inv, int context, int slot, ref bool handled) => handled = IxbeLia.Misc.Wiki.TryWikiClick(inv[slot]);

		static partial void OnDraw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Item[] inv, int context, int slot, Microsoft.Xna.Framework.Vector2 position) =>
			IxbeLia.Menu.InputState.DrawJourneyExtraItemMarker(spriteBatch, inv[slot].type, position);
	}
}
