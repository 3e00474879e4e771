/*
 * Runs the built TerrariaUpdater.exe as a child process against a per-test Server on loopback and
 * checks what it leaves in the game folder. The constructor gives each test fresh game and data
 * folders. ServeUpdater writes updater.txt, whose tags carry the version, the log URL and name,
 * the notice text and the exe URL. RunUpdater points the child at that file through
 * TERRARIA_UPDATER_URL and returns its console output, and AssertGameStarted polls for the marker
 * file. Dispose stops Server and deletes the test's tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UpdateServer;
using Xunit;

namespace TerrariaUpdater.Tests
{
    /// <summary>
    /// Each test has a game folder and a data folder of its own, and the update-server stand-in on
    /// 127.0.0.1 serving updater.txt, the change log and the new game exe from the data folder.
    /// </summary>
    public class TerrariaUpdaterTests : IDisposable
    {
        /// <summary>
        /// The test output folder, holding TerrariaUpdater.exe and the Terraria.exe that is copied
        /// from it.
        /// </summary>
        static readonly string bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// An instance field, and xUnit makes one instance per test, so each test has its own tree.
        /// </summary>
        readonly string root = Path.Combine( Path.GetTempPath(), "TerrariaUpdater.Tests-" + Guid.NewGuid().ToString( "N" ) );
        readonly string game, data;
        readonly Server server;

        public TerrariaUpdaterTests()
        {
            game = Directory.CreateDirectory( Path.Combine( root, "game" ) ).FullName;
            // Creates data/updater but keeps data itself as Server's folder, so URLs under
            // updater/ resolve inside it.
            data = Directory.CreateDirectory( Path.Combine( root, "data", "updater" ) ).Parent.FullName;
            File.WriteAllText( Path.Combine( data, "updater", "changes.txt" ), "RC13: changes" );
            // The exe the updater downloads is the test build's Terraria.exe, so the result can be
            // compared byte for byte.
            File.Copy( Path.Combine( bin, "Terraria.exe" ), Path.Combine( data, "updater", "Terraria.exe" ) );
            // Port 0 lets the OS pick an unused loopback port, released before Server binds it.
            var probe = new TcpListener( IPAddress.Loopback, 0 );
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new Server( port, data );
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete( root, true );
        }

        /// <summary>
        /// updater.txt sits at data's root; logName is written unchanged, so a test can pass a path
        /// with ../ in it.
        /// </summary>
        void ServeUpdater( string version, string logName ) => File.WriteAllText( Path.Combine( data, "updater.txt" ),
            "<VER>" + version + "</VER>\n<LINKLOG>" + server.Url + "updater/changes.txt</LINKLOG><LOGNAME>" + logName + "</LOGNAME>\n" +
            "<TEXT>Вышло обновление RC13.\nСписок изменений в файле.</TEXT>\n<LINKEXE>" + server.Url + "updater/Terraria.exe</LINKEXE>\n" );

        /// <summary>Runs the updater in the game folder as its user would, with no console input.</summary>
        string RunUpdater()
        {
            // UseShellExecute must be false for stdin and stdout to be redirected.
            var start = new ProcessStartInfo( Path.Combine( bin, "TerrariaUpdater.exe" ) )
            {
                WorkingDirectory = game,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // Set on the child's environment only; the URL includes the ?dl=1 query.
            start.EnvironmentVariables["TERRARIA_UPDATER_URL"] = server.Url + "updater.txt?dl=1";
            using( var process = Process.Start( start ) )
            {
                // Closing stdin gives any console read end-of-file, so a prompt cannot hang the
                // child.
                process.StandardInput.Close();
                // Read starts before the wait so a full stdout pipe cannot stall the child and
                // block WaitForExit.
                var output = process.StandardOutput.ReadToEndAsync();
                bool ended = process.WaitForExit( 30000 );
                // A hung child is killed before the assert fails, so it does not outlive the test.
                if( !ended )
                    process.Kill();
                Assert.True( ended, "the updater did not end" );
                return output.Result;
            }
        }

        // The stand-in game exe writes game-started.txt when it runs; it is given up to 20 s.
        void AssertGameStarted( string message )
        {
            var end = DateTime.Now.AddSeconds( 20 );
            while( !File.Exists( Path.Combine( game, "game-started.txt" ) ) && DateTime.Now < end )
                Thread.Sleep( 50 );
            // The file is checked once more after the loop, so a marker that appears in time
            // passes even on the last poll.
            Assert.True( File.Exists( Path.Combine( game, "game-started.txt" ) ), message );
        }

        [Fact]
        public void NewerVersionDownloadsTheLogAndExeSwapsTheExeAndStartsIt()
        {
            // The current game exe is plain text, so the test can tell which one became
            // Terraria_old.exe after the swap.
            ServeUpdater( "1.3.0.6 Рус RC13", "changes.txt" );
            File.WriteAllText( Path.Combine( game, "Terraria.exe" ), "old game" );

            string output = RunUpdater();

            Assert.Contains( "Вышло обновление RC13.\nСписок изменений в файле.", output );
            Assert.Contains( "Обновление: 100% Готово...", output );
            Assert.Equal( "RC13: changes", File.ReadAllText( Path.Combine( game, "changes.txt" ) ) );
            Assert.Equal( "old game", File.ReadAllText( Path.Combine( game, "Terraria_old.exe" ) ) );
            Assert.Equal( File.ReadAllBytes( Path.Combine( data, "updater", "Terraria.exe" ) ), File.ReadAllBytes( Path.Combine( game, "Terraria.exe" ) ) );
            // No Terraria_new.exe may remain after the swap.
            Assert.False( File.Exists( Path.Combine( game, "Terraria_new.exe" ) ) );
            AssertGameStarted( "the new game exe was not started" );
        }

        [Fact]
        public void EqualVersionStartsTheGameAndEnds()
        {
            ServeUpdater( "1.3.0.6 Рус RC12", "changes.txt" );
            // The served exe is already in place, and the game must still be started.
            File.Copy( Path.Combine( data, "updater", "Terraria.exe" ), Path.Combine( game, "Terraria.exe" ) );
            RunUpdater();
            AssertGameStarted( "the game was not started again" );
        }

        [Fact]
        public void AFailedDownloadKeepsTheOldGameExe()
        {
            ServeUpdater( "1.3.0.6 Рус RC13", "changes.txt" );
            // With the served exe deleted its download fails, and the existing exe must stay byte
            // for byte.
            File.Delete( Path.Combine( data, "updater", "Terraria.exe" ) );
            File.Copy( Path.Combine( bin, "Terraria.exe" ), Path.Combine( game, "Terraria.exe" ) );
            Assert.Contains( "Ошибка обнонвления...", RunUpdater() );
            Assert.Equal( File.ReadAllBytes( Path.Combine( bin, "Terraria.exe" ) ), File.ReadAllBytes( Path.Combine( game, "Terraria.exe" ) ) );
            Assert.False( File.Exists( Path.Combine( game, "Terraria_new.exe" ) ) );
        }

        [Fact]
        public void EqualVersionDownloadsNothingAndALogNameOutsideTheFolderIsRefused()
        {
            ServeUpdater( "1.3.0.6 Рус RC12", "changes.txt" );
            // GetVersion runs in-process by reflection, with the current folder and
            // TERRARIA_UPDATER_URL set as RunUpdater sets them for the child; both are
            // process-wide, so finally restores them.
            string folder = Environment.CurrentDirectory;
            Environment.CurrentDirectory = game;
            Environment.SetEnvironmentVariable( "TERRARIA_UPDATER_URL", server.Url + "updater.txt?dl=1" );
            try
            {
                Type.GetType( "TerrariaUpdater.Program, TerrariaUpdater" ).GetMethod( "GetVersion", BindingFlags.Static | BindingFlags.NonPublic ).Invoke( null, null );
            }
            finally
            {
                Environment.CurrentDirectory = folder;
                Environment.SetEnvironmentVariable( "TERRARIA_UPDATER_URL", null );
            }
            // With an equal version nothing at all is written to the game folder.
            Assert.Empty( Directory.GetFileSystemEntries( game ) );

            // A LOGNAME of ../changes.txt would land in root; the updater must report an error and
            // write nothing there or in the game folder.
            ServeUpdater( "1.3.0.6 Рус RC13", "../changes.txt" );
            string output = RunUpdater();
            Assert.Contains( "Ошибка обнонвления...", output );
            Assert.False( File.Exists( Path.Combine( root, "changes.txt" ) ) );
            Assert.Empty( Directory.GetFileSystemEntries( game ) );
        }
    }
}
