/*
 * Drives the shared update window through its controls as a user would. The tests then check what
 * lands in the game folder, in Server's recorded queries and in the message boxes. All tests use
 * the one UpdateForm that Harness starts once and keeps, so each sets the edition, combos and
 * files it relies on before acting, and restores in finally any config, control or served file it
 * changes. Install pairs a click with Dialogs.Next and a wait for the window to be enabled again.
 * Downloaded files are identified by the text Harness.Served wrote for their version, edition and
 * path.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Xunit;
using static TerrariaRusUpdate.Tests.Harness;

namespace TerrariaRusUpdate.Tests
{
    public class TerrariaRusUpdateTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, but only the first construction starts the window;
        /// later ones return it at once.
        /// </summary>
        public TerrariaRusUpdateTests()
        {
            // Mono's Windows Forms keeps to the first thread that used it: that is the window's, as in the program.
            Assert.NotNull( Window );
        }

        /// <summary>
        /// Control has no PerformClick, so it is looked up on the runtime type (Button or
        /// RadioButton); inside OnUi the handlers run on the UI thread and Click returns once they
        /// do.
        /// </summary>
        static void Click( string button ) => OnUi( () => { var c = Get<Control>( button ); c.GetType().GetMethod( "PerformClick" ).Invoke( c, null ); } );

        static void Choose( string combo, string item ) => OnUi( () =>
        {
            var box = Get<ComboBox>( combo );
            // IndexOf gives -1 for an item not in the list, which clears the selection instead of
            // failing.
            box.SelectedIndex = box.Items.IndexOf( item );
        } );

        /// <summary>Clicks Install and returns the result box's text once the window is usable again.</summary>
        static string Install()
        {
            // Drops boxes from earlier tests so Next returns this install's result.
            Dialogs.Clear();
            Click( "buttonUpdate" );
            string result = Dialogs.Next();
            // The result box can appear before the window is enabled again; waiting here keeps the
            // next test's clicks off a disabled window.
            Until( () => OnUi( () => Window.Enabled ) );
            return result;
        }

        /// <summary>
        /// Folders are removed recursively; File.Delete does nothing for a missing file, so paths
        /// may already be gone.
        /// </summary>
        static void Delete( params string[] paths )
        {
            foreach( string path in paths )
                if( Directory.Exists( path ) )
                    Directory.Delete( path, true );
                else
                    File.Delete( path );
        }

        [Fact]
        public void StartShowsTheConfiguredVersionAndTheServersLatest()
        {
            Assert.Equal( "1.3.5.3-1", OnUi( () => Get<Label>( "labelCurVer" ).Text ) );
            Assert.Equal( "1.4.0.5-1", OnUi( () => Get<Label>( "labelLastVer" ).Text ) );
            // The window's start-up request recorded this query; Queries keeps it for the whole
            // run, so the order of tests does not matter.
            Assert.Contains( "?from=TerrariaRusUpdate&clientType=Steam&clientVersion=1.3.5.3-1", Queries );
        }

        [Fact]
        public void StartWithoutConfigAsksAboutAutoUpdateAndSavesTheAnswer()
        {
            // Without a config file Config.Load asks the auto-update question; Dialogs answers No,
            // which must be saved as checkUpdate false.
            File.Delete( Config.updateConfigFile );
            Dialogs.Clear();
            Dialogs.YesNo = DialogResult.No;
            try
            {
                Config.Load();
                Assert.StartsWith( "Вы хотите чтобы при запуске", Dialogs.Next() );
                Assert.False( JsonConvert.DeserializeObject<UpdateConfig>( File.ReadAllText( Config.updateConfigFile ) ).checkUpdate );
            }
            finally
            {
                // Restores the answer and the config and reloads, since later tests share both.
                Dialogs.YesNo = DialogResult.Yes;
                File.WriteAllText( Config.updateConfigFile, ConfigJson );
                Config.Load();
            }
        }

        [Fact]
        public void SettingsButtonAsksAgainAndTheSavedConfigReadsBack()
        {
            Dialogs.Clear();
            Dialogs.YesNo = DialogResult.No;
            try
            {
                // The click is posted with BeginInvoke so OnUi returns before the modal question
                // box opens and blocks the UI thread.
                OnUi( () => Window.BeginInvoke( new Action( () => Get<Button>( "buttonSettings" ).PerformClick() ) ) );
                Assert.StartsWith( "Вы хотите чтобы при запуске", Dialogs.Next() );
                // The saved file is polled, since it is written after Dialogs answers on the UI
                // thread.
                Until( () => !File.ReadAllText( Config.updateConfigFile ).Contains( "\"checkUpdate\":true" ) );
                Config.Load();
                Assert.False( Config.c.checkUpdate );
                Assert.Equal( "1.3.5.3-1", Config.c.clientVersion );
                Assert.Equal( "Steam", Config.c.clientType );
            }
            finally
            {
                Dialogs.YesNo = DialogResult.Yes;
                File.WriteAllText( Config.updateConfigFile, ConfigJson );
                Config.Load();
            }
        }

        [Fact]
        public void EditionChoiceFiltersTheTranslationList()
        {
            Click( "radioButtonGOG" );
            Assert.Equal( new[] { "1.3.5.3-2", "1.4.0.5-1" }, Items( "comboBoxRusVer" ) );

            Click( "radioButtonServer" );
            Assert.Equal( new[] { "Любая", "1.3.5.3" }, Items( "comboBoxGameVer" ) );
            Assert.Equal( new[] { "1.3.5.3-1", "1.3.5.3-2" }, Items( "comboBoxRusVer" ) );
            Assert.False( OnUi( () => Get<CheckBox>( "checkBoxServer" ).Enabled ) );

            Click( "radioButtonSteam" );
            Assert.Equal( new[] { "1.3.5.3-1", "1.3.5.3-2", "1.4.0.5-1" }, Items( "comboBoxRusVer" ) );
            // Back on Steam, checkBoxServer is enabled and checked again.
            Assert.True( OnUi( () => Get<CheckBox>( "checkBoxServer" ).Enabled && Get<CheckBox>( "checkBoxServer" ).Checked ) );
        }

        [Fact]
        public void GameVersionChoiceKeepsThatGamesTranslationsAndPicksTheLast()
        {
            Click( "radioButtonSteam" );
            Choose( "comboBoxGameVer", "1.3.5.3" );
            Assert.Equal( new[] { "1.3.5.3-1", "1.3.5.3-2" }, Items( "comboBoxRusVer" ) );
            Assert.Equal( "1.3.5.3-2", OnUi( () => Get<ComboBox>( "comboBoxRusVer" ).Text ) );

            Choose( "comboBoxGameVer", "Любая" );
            // Любая brings back all three Steam translations.
            Assert.Equal( 3, Items( "comboBoxRusVer" ).Length );
        }

        [Fact]
        public void AGameVersionWithoutTranslationsLeavesTheListEmpty()
        {
            Click( "radioButtonSteam" );
            Updater.GetLastVersions( "Steam", "1.3.5.3-1", false );
            Choose( "comboBoxGameVer", "1.2.0.5" );
            Assert.Empty( Items( "comboBoxRusVer" ) );
        }

        [Fact]
        public void InstallDownloadsTheChosenTranslationIntoTheGameFolder()
        {
            // Removes earlier installs' files so every file checked below comes from this install.
            Delete( "Terraria.exe", "TerrariaServer.exe", "Content" );
            Click( "radioButtonSteam" );
            Choose( "comboBoxGameVer", "Любая" );
            Choose( "comboBoxRusVer", "1.3.5.3-2" );
            // Unchecked so TerrariaServer.exe is skipped, as updateServer=False in the query and
            // the absent file confirm; finally rechecks it because the window is shared.
            OnUi( () => Get<CheckBox>( "checkBoxServer" ).Checked = false );
            try
            {
                Assert.Equal( "Русификатор обновлён.", Install() );
            }
            finally
            {
                OnUi( () => Get<CheckBox>( "checkBoxServer" ).Checked = true );
            }
            Assert.Contains( "?from=FullUpdate&clientType=Steam&clientVersion=1.3.5.3-1&targetVersion=1.3.5.3-2&updateServer=False", Queries );
            Assert.Equal( Served( "1.3.5.3-2", "Steam", "Content/ru.txt" ), File.ReadAllText( "Content/ru.txt" ) );
            Assert.Equal( Served( "1.3.5.3-2", "Steam", "Terraria.exe" ), File.ReadAllText( "Terraria.exe" ) );
            Assert.False( File.Exists( "TerrariaServer.exe" ) );
            // ProgressForm.instance keeps its last label after the install; Content/ru.txt is the
            // last of the Steam files once TerrariaServer.exe is skipped.
            Assert.Equal( "Файл: Content/ru.txt", OnUi( () => Get<Label>( "labelFile", ProgressForm.instance ).Text ) );
        }

        [Fact]
        public void AFailedDownloadIsShownAndNotReportedAsInstalled()
        {
            string served = Path.Combine( Files, "versions", "1.4.0.5-1", "Steam", "Terraria.exe" );
            // With the served exe moved away its download fails with 404; finally moves it back
            // for later tests.
            File.Move( served, served + ".away" );
            Click( "radioButtonSteam" );
            Choose( "comboBoxGameVer", "Любая" );
            Choose( "comboBoxRusVer", "1.4.0.5-1" );
            try
            {
                Assert.Contains( "404", Install() );
            }
            finally
            {
                File.Move( served + ".away", served );
            }
        }

        [Fact]
        public void InstallRefusesAFileOutsideTheGameFolder()
        {
            Delete( "Terraria.exe" );
            Click( "radioButtonGOG" );
            Choose( "comboBoxGameVer", "Любая" );
            Choose( "comboBoxRusVer", "1.4.0.5-1" );
            Dialogs.Clear();
            Click( "buttonUpdate" );
            Assert.Contains( "File path is outside the game folder: ../outside.txt", Dialogs.Next() );
            Assert.Equal( "Русификатор обновлён.", Dialogs.Next() );
            Until( () => OnUi( () => Window.Enabled ) );
            Assert.Equal( Served( "1.4.0.5-1", "GOG", "Terraria.exe" ), File.ReadAllText( "Terraria.exe" ) );
            // Root is the game folder's parent, where ../outside.txt would have resolved.
            Assert.False( File.Exists( Path.Combine( Root, "outside.txt" ) ) );
        }

        [Fact]
        public void ServerErrorIsShown()
        {
            Click( "radioButtonSteam" );
            // Text is set directly to a key absent from versions.json; the server's error comes
            // back in the result box.
            OnUi( () => Get<ComboBox>( "comboBoxRusVer" ).Text = "9.9.9.9-1" );
            Assert.Equal( "Ошибка: Версия «9.9.9.9-1» не найдена.", Install() );
        }

        [Fact]
        public void ClosingTheProgressWindowCancelsOnlyThatInstall()
        {
            // Empties Content so the count below sees only this install's files.
            Delete( "Content" );
            Click( "radioButtonServer" );
            // The 41 files of this version keep the install running long enough to be seen in
            // progress and then closed.
            Choose( "comboBoxRusVer", "1.3.5.3-1" );
            Dialogs.Clear();
            Click( "buttonUpdate" );
            Until( () => OnUi( () => Get<Label>( "labelFile", ProgressForm.instance ).Text.StartsWith( "Файл: Content/" ) ) );
            // Close is posted so OnUi returns before the confirm box blocks; Dialogs answers it
            // Yes by default.
            OnUi( () => Window.BeginInvoke( new Action( ProgressForm.instance.Close ) ) );
            Assert.Equal( "Вы хотите отменить обновление?", Dialogs.Next() );
            Assert.Equal( "Обновление отменено.", Dialogs.Next() );
            Until( () => OnUi( () => Window.Enabled ) );
            // Some but not all of the 40 Content files arrived: the download had started and the
            // cancel stopped it before the last.
            Assert.InRange( Directory.GetFiles( "Content" ).Length, 1, 39 );

            // A later install must still succeed, showing that the cancel ended only the first
            // one.
            Choose( "comboBoxRusVer", "1.3.5.3-2" );
            Assert.Equal( "Русификатор обновлён.", Install() );
        }

        [Fact]
        public void UpdateClientDownloadsTheLatestGameExeAndStartsIt()
        {
            // Both are removed so the byte compare and the marker can only come from this call.
            File.Delete( "Terraria.exe" );
            File.Delete( "game-started.txt" );
            Dialogs.Clear();
            // Called directly on the test thread; its result box is still caught by Dialogs.
            Updater.UpdateClient( "GOG" );
            Assert.Equal( "Русификатор обновлён.", Dialogs.Next() );
            Assert.Equal( File.ReadAllBytes( Path.Combine( Files, "last", "GOG", "Terraria.exe" ) ), File.ReadAllBytes( "Terraria.exe" ) );
            // The downloaded exe writes game-started.txt in the game folder when it runs.
            Until( () => File.Exists( "game-started.txt" ) );
        }
    }
}
