/*
 * Tests that drive each minigame the way a player would: a chat command or a Hub start call, then
 * simulated keys and clicks, with Play.Until polling until a visible result appears or a time
 * limit in seconds runs out. Each test enters the world first, and Dispose leaves it after every
 * test, so tests do not share a session. Static fields such as bot skill, starting seat, walls and
 * points are set before the chat command, so the match starts with them. Games built from blocks
 * are checked by counting tiles of given type ids, and each such test ends with its clear command.
 * The trailer test makes its own clip and serves it from a loopback server.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using IxbeLia.Games;
using IxbeLia.Gta;
using IxbeLia.Tests.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Terraria;
using Xunit;

namespace IxbeLia.Tests.Games
{
    /// <summary>Each game played as a player starts it: its chat command (or the button the Hub has for it), then keys and clicks.</summary>
    public class GameJobTests : System.IDisposable
    {
        /// <summary>
        /// xUnit calls Dispose after each test, even a failed one, so the next test enters the
        /// world again.
        /// </summary>
        public void Dispose() => Play.Leave();

        [Fact]
        public void TicTacToeAgainstTheComputerPlaysToAResult()
        {
            Play.InWorld();
            // Set before ".ttt bot" so the new match uses this bot skill and this first mover.
            TicTacToe.BotSkill = 2;
            TicTacToe.Starts = 0;
            Play.Chat(".ttt bot");
            GameMatch match = GameLobby.Match;
            Assert.Same(TicTacToe.Game, match.Game);
            // Play.Until returns the chat gathered while it waits. Cells 0 to 8 are tried in
            // order, and the loop stops once it is no longer my turn, so each poll makes at most
            // one accepted move.
            string chat = Play.Until(() =>
            {
                // The first free cell: the board refuses the taken ones.
                for (byte cell = 0; cell < 9 && match.MyTurn; cell++) GameLobby.PlayMove(new[] { cell });
                return match.State == MatchState.Over;
            });
            Assert.Equal(MatchState.Over, match.State);
            // The perfect computer never loses.
            Assert.NotEqual(match.MySeat, match.Result);
            // A Result of 2 means a draw. Otherwise the other seat won, because the previous
            // assert ruled out my seat.
            Assert.Contains(match.Result == 2 ? "Draw against" : "won this one", chat);
            GameLobby.LeaveMatch();
        }

        [Fact]
        public void ChessAgainstTheComputerPlaysToAResult()
        {
            Play.InWorld();
            // The bot plays at skill 0, and my moves come from the board's own Think at depth 2.
            Chess.BotSkill = 0;
            Chess.Side = 0;
            Play.Chat(".chess bot");
            GameMatch match = GameLobby.Match;
            Assert.Same(Chess.Game, match.Game);
            // My moves are the engine's own at Hard, against the computer at Easy.
            string chat = Play.Until(() =>
            {
                // Think returns a function that produces the move. It is called at once, and its
                // result is played.
                if (match.MyTurn) GameLobby.PlayMove(match.Board.Think(2)());
                return match.State == MatchState.Over;
            }, 180);
            Assert.Equal(MatchState.Over, match.State);
            // Three outcomes map to three messages: 2 for a draw, my seat for a win, anything else
            // for a loss.
            Assert.Contains(match.Result == 2 ? "Draw against" : match.Result == match.MySeat ? "You beat" : "won this one", chat);
            GameLobby.LeaveMatch();
        }

        [Fact]
        public void TetrisIsPlayedUntilTheWellFillsAndTheScoreIsKept()
        {
            Play.InWorld();
            Play.Chat(".tetris");
            Play.Click("Start");
            // Every piece dropped where it appears, until they stack over the top.
            string chat = Play.Until(() => { Play.Key(Keys.Space); return Play.Shows("Game over"); }, 60);
            Assert.True(Play.Shows("Game over"));
            // A positive best score shows that the finished game submitted its score.
            Assert.True(Scores.Best(Scores.Tetris) > 0);
            Tetris.Close();
        }

        [Fact]
        public void SnakeRunsIntoTheWall()
        {
            Play.InWorld();
            // Walls is set before the game starts, and no steering keys are pressed, so the game
            // ends on its own.
            Snake.Walls = 1;
            Play.Chat(".snake");
            Play.Click("Start");
            Play.Until(() => Play.Shows("Game over"), 30);
            Assert.True(Play.Shows("length"));
            Snake.Close();
        }

        [Fact]
        public void ScoresListTheTetrisBoard()
        {
            Play.InWorld();
            Scores.Submit(Scores.Tetris, 987654);
            string chat = Play.Chat(".scores");
            Assert.Contains("Tetris: top", chat);
            // The score is shown with thousands separators: 987654 appears as "987,654".
            Assert.Contains("987,654  <", chat);
        }

        [Fact]
        public void TetrisArtIsBuiltInTheWorldPlayedAndCleared()
        {
            Play.InWorld();
            Assert.Contains("building the well", Play.Chat(".tetrisart"));
            // Tile type 38 is counted as the well's walls. The wait ends once building has placed
            // at least one.
            Play.Until(() => Play.Blocks(t => t == 38) > 0);
            int walls = Play.Blocks(t => t == 38);
            Assert.True(walls >= 50);
            Play.Key(Keys.Left);
            // Types 262 to 268 are counted as piece blocks. Four or more means at least one whole
            // piece is in the world.
            Play.Until(() => Play.Blocks(t => t >= 262 && t <= 268) >= 4, 10);
            Assert.True(Play.Blocks(t => t >= 262 && t <= 268) >= 4);
            Play.Chat(".tetrisart clear");
            Play.Until(() => Play.Blocks(t => t == 38) == 0, 10);
            // After clear, neither wall tiles nor piece tiles may remain.
            Assert.Equal(0, Play.Blocks(t => t == 38 || (t >= 262 && t <= 268)));
        }

        [Fact]
        public void SnakeArtIsBuiltInTheWorldPlayedAndCleared()
        {
            Play.InWorld();
            Assert.Contains("Snake art: building", Play.Chat(".snakeart 20 10"));
            Assert.Contains("ready", Play.Until(() => Play.Blocks(t => t == 267) > 0));
            // For a 20 by 10 field the frame is 2*22 + 2*10 = 64 tiles of type 267: each
            // horizontal side spans the width plus both corners, and each vertical side spans the
            // height.
            Assert.Equal(2 * 22 + 2 * 10, Play.Blocks(t => t == 267));
            Play.Key(Keys.Down);
            // The snake's body and the fruit appear, and the body moves on.
            Play.Until(() => Play.Blocks(t => t == 265) == 4 && Play.Blocks(t => t == 266) == 1, 5);
            // Type 265 is counted as the snake's body, which still has four tiles after it moves.
            Assert.Equal(4, Play.Blocks(t => t == 265));
            Play.Chat(".snakeart clear");
            Play.Until(() => Play.Blocks(t => t == 267) == 0, 10);
            Assert.Equal(0, Play.Blocks(t => t == 265 || t == 266 || t == 267));
        }

        /// <summary>Snake art started again: in place its frame stands whole, at another spot the field before is taken away.</summary>
        [Fact]
        public void SnakeArtStartedAgainReplacesTheFieldBefore()
        {
            Play.InWorld();
            Play.Chat(".snakeart 20 10");
            // Waits for the whole 64-tile frame before starting again in the same place.
            Play.Until(() => Play.Blocks(t => t == 267) == 64);
            Play.Chat(".snakeart 20 10");
            Play.For(1);
            // Restarting in place leaves the frame whole, with 64 tiles, not doubled.
            Assert.Equal(64, Play.Blocks(t => t == 267));
            // Moving the screen 60 tiles (16 pixels each) makes the next field start somewhere
            // else.
            Main.screenPosition.X += 60 * 16;
            Play.Chat(".snakeart 20 10");
            Play.For(1);
            // Only the new field's frame is in view, and it is whole.
            Assert.Equal(64, Play.Blocks(t => t == 267));
            Main.screenPosition.X -= 60 * 16;
            // Back at the first spot, no body, fruit or frame tiles are left.
            Assert.Equal(0, Play.Blocks(t => t == 265 || t == 266 || t == 267));
            Play.Chat(".snakeart clear");
            Play.For(1);
        }

        [Fact]
        public void ArtAtTheWorldsEdgeIsRefusedAndLeavesNothingToClear()
        {
            Play.InWorld();
            // The mouse on the world's corner.
            Main.screenPosition = new Vector2(-Main.mouseX, -Main.mouseY);
            foreach (string art in new[] { ".tetrisart", ".snakeart" })
            {
                Assert.Contains("Too close to the edge of the world.", Play.Chat(art));
                // Clear after a refused build must not report a failure.
                Assert.DoesNotContain("That failed", Play.Chat(art + " clear"));
            }
        }

        [Fact]
        public void BreakoutBreaksBricksInTheWorld()
        {
            Play.InWorld();
            Assert.Contains("Breakout: building the field", Play.Chat(".breakout"));
            // Type 350 is counted as the field's walls.
            Assert.Contains("Breakout: ready", Play.Until(() => Play.Blocks(t => t == 350) > 0));
            Play.Key(Keys.Up);
            // The bricks' gemspark and stone inside the field (the life markers sit in its top wall).
            Point middle = Main.MouseWorld.ToTileCoordinates();
            System.Func<int> bricks = () =>
            {
                int count = 0;
                for (int x = middle.X - 16; x < middle.X + 16; x++)
                    for (int y = middle.Y - 13; y < middle.Y + 13; y++)
                        if (Main.tile[x, y].active() && (Main.tile[x, y].type >= 262 && Main.tile[x, y].type <= 268 && Main.tile[x, y].type != 267 || Main.tile[x, y].type == 46)) count++;
                return count;
            };
            Play.Until(() => bricks() > 0, 5);
            // The count before the second press is the baseline that a broken brick must lower.
            int built = bricks();
            Play.Key(Keys.Up);
            Play.Until(() => bricks() < built, 20);
            Assert.True(bricks() < built);
            Play.Chat(".breakout clear");
            Play.Until(() => Play.Blocks(t => t == 350) == 0, 10);
            Assert.Equal(0, Play.Blocks(t => t == 350));
        }

        /// <summary>The Hub's Breakout button while a field stands elsewhere takes that field away and builds the new one.</summary>
        [Fact]
        public void BreakoutStartedAgainElsewhereTakesTheOldFieldAway()
        {
            Play.InWorld();
            Play.Chat(".breakout");
            Play.Until(() => Play.Blocks(t => t == 350) > 0);
            Play.For(1);
            // The first field's wall count, for comparison with the field rebuilt elsewhere.
            int walls = Play.Blocks(t => t == 350);
            // The player moves 80 tiles right before StartNearYou, so the new field is built away
            // from the one on screen.
            Main.LocalPlayer.position.X += 80 * 16;
            BreakoutArt.StartNearYou();
            Play.Until(() => Play.Blocks(t => t == 350) == 0, 10);
            Assert.Equal(0, Play.Blocks(t => t == 350));
            // The screen moves 80 tiles right and 18 up to see the new field, which must have as
            // many walls as the first.
            Main.screenPosition.X += 80 * 16;
            Main.screenPosition.Y -= 18 * 16;
            Play.For(1);
            Assert.Equal(walls, Play.Blocks(t => t == 350));
            Play.Chat(".breakout clear");
            Play.For(1);
        }

        [Fact]
        public void PingPongAgainstTheComputerIsPlayedOnATableOfBlocks()
        {
            Play.InWorld();
            // A one-point match, so a single goal ends it.
            PingPong.Points = 1;
            Play.Chat(".pingpong bot");
            GameMatch match = GameLobby.Match;
            Assert.Same(PingPong.Game, match.Game);
            // The table: conduit walls, hellstone goals and both paddles.
            Play.Until(() => Play.Blocks(t => t == Terraria.ID.TileID.RubyGemspark) == 5);
            Assert.True(Play.Blocks(t => t == Terraria.ID.TileID.MartianConduitPlating) > 90);
            Assert.Equal(5, Play.Blocks(t => t == Terraria.ID.TileID.SapphireGemspark));
            string chat = Play.Until(() => match.State == MatchState.Over, 40);
            Assert.Contains("Ping Pong: ", chat);
            // The winner reaches the single point set above, so the final score reads 1 to 0.
            Assert.Contains(" wins 1 to 0", chat);
            Play.Chat(".pingpong clear");
            Play.For(1);
            Assert.Equal(0, Play.Blocks(t => t == Terraria.ID.TileID.MartianConduitPlating));
        }

        /// <summary>The sequence with its trailer fetched from a local address and played through the client's video playback.</summary>
        [Fact]
        public void GtaSequenceInstallsPlaysTheTrailerAndFailsTheSystemCheck()
        {
            Play.InWorld();
            string folder = Path.Combine(HeadlessRun.Root, "trailer");
            Directory.CreateDirectory(folder);
            string clip = Path.Combine(folder, "trailer.mp4");
            // Makes a two-second 96x64 MPEG-4 clip with a 440 Hz tone, to be served as the
            // trailer.
            using (var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", "-y -v error -f lavfi -i testsrc=size=96x64:rate=10 -f lavfi -i sine=frequency=440 -t 2 -c:v mpeg4 -c:a aac -shortest \"" + clip + "\"") { UseShellExecute = false }))
                ffmpeg.WaitForExit();
            // Binding to port 0 lets the system pick a free port. The listener is stopped so the
            // update server can bind to it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            using (var server = new UpdateServer.Server(port, folder))
            {
                GtaTrailer.Address = server.Url + "trailer.mp4";
                GtaSix.Open();
                // The buttons take clicks once they have faded in.
                Play.For(1);
                Play.Click("Play with keyboard");
                Assert.True(GtaSix.HidesCursor);
                // The trailer's picture comes through the client's video playback.
                Play.Until(() => GtaTrailer.HasPicture, 30);
                Assert.True(GtaTrailer.HasPicture);
                Play.Until(() => Play.Shows("Press Enter to start"), 30);
                Assert.True(GtaTrailer.Ready);
                // The copy saved in the client's folder must be as long as the served file.
                Assert.Equal(new FileInfo(clip).Length, new FileInfo(Directory.GetFiles(IxbeLia.Core.ClientSettings.IxbeLiaFolder, "GtaTrailer-*.mp4")[0]).Length);
                // Enter counts once the prompt has faded in.
                Play.For(1);
                Play.Key(Keys.Enter);
                Play.Until(() => Play.Shows("Your PC isn't powerful enough"), 10);
                Assert.True(Play.Shows("Your PC isn't powerful enough"));
                // Waits 1.7 seconds after the message before Escape, which must close the
                // sequence.
                Play.For(1.7);
                Play.Key(Keys.Escape);
                Assert.False(GtaSix.IsOpen);
            }
        }
    }
}
