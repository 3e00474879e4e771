/*
 * Checks that shared content moves between two clients on one game server. The test process is one
 * client and a second client process is started with the picture host URLs in its settings. The
 * other client links its held item with .share, and the test waits for it in ItemShare.Inbox. This
 * client then links its player, a copied 3x2 area and an attached file, and submits each chat line
 * through Send. Files then waits for each kind to land in the other client's received folders.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using IxbeLia.Building;
using IxbeLia.ChatImages;
using IxbeLia.Items;
using IxbeLia.Net.Pipe;
using IxbeLia.Sharing;
using IxbeLia.Tests.Core;
using IxbeLia.Tests.Net;
using IxbeLia.Transfer;
using Terraria;
using Xunit;
using FileShare = IxbeLia.Sharing.FileShare;

namespace IxbeLia.Tests.Building
{
    public class ShareTests
    {
        /// <summary>
        /// Two clients on the game server stand-in: the other one links the item it holds (.share) and this one
        /// gets it in its received items; this one links its character, what it copied and a file, and they land
        /// in the other one's received folders (the file through the picture host stand-in).
        /// </summary>
        [Fact]
        public void SharesTravelBetweenTwoClients()
        {
            string root = Path.Combine(HeadlessRun.Root, "share-" + Guid.NewGuid().ToString("N"));
            using (var pictures = new WebServices.Server(Build.FreePort(), Path.Combine(root, "web")))
            using (GameServer.Server server = Online.Server(s => s.ServerSideCharacters = true))
            {
                // These static URLs point this process at the local picture server, and the same
                // values go into the other client's settings so both sides upload and download
                // there.
                ImgurClient.ApiUrl = pictures.Url + "imgur/3/image";
                ImageTransfer.ImageHost = pictures.Url + "imgur/i/";
                string other = Path.Combine(root, "other");
                var client = Build.Client(other, "{ \"ImgurApiUrl\": \"" + ImgurClient.ApiUrl + "\", \"ImageTransferHost\": \"" + ImageTransfer.ImageHost + "\" }",
                    "-connect 127.0.0.1 -port " + server.Port);
                try
                {
                    Online.Join(server);
                    // Until only waits; the assertion after it gives the failure a message when
                    // the pipe isn't ready or the server doesn't count both players.
                    Online.Until(() => PipeNet.Ready && server.Players().Count == 2, 30);
                    Assert.True(PipeNet.Ready && server.Players().Count == 2, "both clients on the pipe");
                    // The inbox is emptied so the single entry checked below can only come from
                    // this .share.
                    ItemShare.Inbox.Clear();
                    // The command is typed into the other client's chat and Enter submits it, as a
                    // player would.
                    client.StandardInput.WriteLine(".share");
                    client.StandardInput.WriteLine("@key Enter");
                    client.StandardInput.Flush();
                    Online.Until(() => ItemShare.Inbox.Count > 0, 20);
                    // The other client's held item is expected to arrive with design type 1.
                    Assert.Equal(1, ItemShare.Inbox.Single().Design.Type);

                    ShareChat.LinkPlayer(Main.LocalPlayer, "Sharer");
                    Send();
                    // Six tiles fill a 3x2 schematic (3 * 2 = 6); each has a different wall, 1 to
                    // 6.
                    Selection.CopiedTiles = Enumerable.Range(0, 6).Select(i => new TileCopy { type = 1, wall = (ushort)(i + 1) }).ToList();
                    Selection.SchematicSizeX = 3;
                    Selection.SchematicSizeY = 2;
                    ShareChat.LinkCopied();
                    Send();
                    // The attached text is later compared byte for byte with the received
                    // notes.txt.
                    Assert.True(FileShare.AttachFile(Encoding.UTF8.GetBytes("Meet at the dungeon."), "notes.txt", null));
                    // The chat line is only sent once it no longer contains "[i/a02", so Send
                    // submits the link as it stands after that change rather than an earlier state
                    // of it.
                    Online.Until(() => !Main.chatText.Contains("[i/a02"), 20);
                    Send();

                    string received = Path.Combine(other, "IxbeLia", "Received");
                    // All three kinds must be present before the wait ends; the assertions after
                    // it name which one is missing.
                    Online.Until(() => Files(received, "Characters", "*.plr") && Files(received, "Schematics", "*") && Files(received, "Files", "notes.txt"), 40);
                    Assert.True(Files(received, "Characters", "*.plr"), "the character");
                    Assert.True(Files(received, "Schematics", "*"), "the schematic");
                    Assert.Equal("Meet at the dungeon.", File.ReadAllText(Path.Combine(received, "Files", "notes.txt")));
                }
                finally
                {
                    // The other client is quit and this one returned to the menu even when an
                    // assertion fails, so later tests start from the menu.
                    Build.Quit(client);
                    Online.AtMenu();
                }
            }
        }

        /// <summary>Sends the chat line as typed, as Enter does.</summary>
        static void Send()
        {
            // The line is read before the chat is closed, and that copy is what gets submitted.
            string line = Main.chatText;
            Main.ClosePlayerChat();
            Main.SubmitChatLine(line);
            // The condition never holds, so this runs out its whole limit of 1 and gives the game
            // time to send the line.
            Online.Until(() => false, 1);
        }

        /// <summary>
        /// The Exists check comes first because Directory.GetFiles throws on a missing folder; a
        /// missing folder counts as no files.
        /// </summary>
        static bool Files(string received, string folder, string pattern) =>
            Directory.Exists(Path.Combine(received, folder)) && Directory.GetFiles(Path.Combine(received, folder), pattern).Length > 0;
    }
}
