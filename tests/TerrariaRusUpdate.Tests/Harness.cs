/*
 * Builds one shared test setup for the update window tests. A temporary root holds a game folder,
 * which becomes the process's current directory, and a data folder that Server serves over
 * loopback. The static constructor fills the data folder with versions.json and one file per
 * version, edition and path, then starts Server. It also wraps the version.json route so each
 * request's query lands in Queries, and points Updater.baseURL at Server. Window writes the
 * config, runs UpdateForm on an STA thread and blocks until it is ready; Get, OnUi, Items and
 * Until read and drive it from test threads. Dialogs polls for message boxes, clicks each one and
 * queues its text for Next.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TerrariaRusUpdate;
using UpdateServer;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace TerrariaRusUpdate.Tests
{
    /// <summary>
    /// One game folder (the current folder), one update-server stand-in on 127.0.0.1 with a data
    /// folder filled here, and one update window on its own UI thread, as the program has them.
    /// </summary>
    static class Harness
    {
        /// <summary>
        /// A fresh GUID suffix per test process keeps separate runs from sharing folders.
        /// </summary>
        public static readonly string Root = Path.Combine( Path.GetTempPath(), "TerrariaRusUpdate.Tests-" + Guid.NewGuid().ToString( "N" ) );
        public static readonly string Game = Path.Combine( Root, "game" );
        public static readonly string Data = Path.Combine( Root, "data" );
        /// <summary>
        /// Matches the files/terraria/ part of Updater.baseURL, so every path under that URL has
        /// its file under this folder.
        /// </summary>
        public static readonly string Files = Path.Combine( Data, "files", "terraria" );
        public static readonly Server Server;
        /// <summary>
        /// Filled by the version.json route handler while tests read it, and kept for the whole
        /// run.
        /// </summary>
        public static readonly ConcurrentQueue<string> Queries = new ConcurrentQueue<string>();
        /// <summary>
        /// The config the window starts with, and the one tests write back after changing it.
        /// </summary>
        public static readonly string ConfigJson = "{\"checkUpdate\":true,\"clientVersion\":\"1.3.5.3-1\",\"clientType\":\"Steam\"}";
        /// <summary>
        /// Assigned only after the Shown wait succeeds, so a non-null form means the window is up.
        /// </summary>
        static UpdateForm form;
        static Thread thread;
        /// <summary>
        /// Set on the UI thread by the form's Shown event and waited on by the test thread in
        /// Window.
        /// </summary>
        static readonly ManualResetEventSlim shown = new ManualResetEventSlim();

        static Harness()
        {
            Directory.CreateDirectory( Game );
            // With the game folder current, relative paths such as Terraria.exe or Content/...
            // used by the update code and the tests resolve inside it.
            Environment.CurrentDirectory = Game;
            var versions = new Dictionary<string, (string game, Dictionary<string, string[]> files)>
            {
                ["1.3.5.3-1"] = ("1.3.5.3", new Dictionary<string, string[]>
                {
                    ["Steam"] = new[] { "Terraria.exe", "TerrariaServer.exe" },
                    ["Server"] = new[] { "TerrariaServer.exe" }.Concat( Enumerable.Range( 0, 40 ).Select( i => "Content/" + i + ".txt" ) ).ToArray(),
                }),
                ["1.3.5.3-2"] = ("1.3.5.3", new Dictionary<string, string[]>
                {
                    ["Steam"] = new[] { "Terraria.exe", "TerrariaServer.exe", "Content/ru.txt" },
                    ["GOG"] = new[] { "Terraria.exe", "Content/ru.txt" },
                    ["Server"] = new[] { "TerrariaServer.exe" },
                }),
                ["1.4.0.5-1"] = ("1.4.0.5", new Dictionary<string, string[]>
                {
                    ["Steam"] = new[] { "Terraria.exe" },
                    ["GOG"] = new[] { "../outside.txt", "Terraria.exe" },
                }),
                ["1.2.0.5-1"] = ("1.2.0.5", new Dictionary<string, string[]>()),
            };
            var json = new Newtonsoft.Json.Linq.JObject();
            foreach( var v in versions )
            {
                json[v.Key] = Newtonsoft.Json.Linq.JObject.FromObject( new { game = v.Value.game, rus = v.Key.Substring( 8 ), files = v.Value.files } );
                foreach( var type in v.Value.files )
                    foreach( string file in type.Value )
                        Write( Path.Combine( Files, "versions", v.Key, type.Key, file ), Served( v.Key, type.Key, file ) );
            }
            Write( Path.Combine( Files, "versions.json" ), json.ToString() );
            // Only GOG gets a last/ folder, holding a copy of the Terraria.exe built beside the
            // tests.
            Directory.CreateDirectory( Path.Combine( Files, "last", "GOG" ) );
            File.Copy( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Terraria.exe" ), Path.Combine( Files, "last", "GOG", "Terraria.exe" ) );

            Server = new Server( FreePort(), Data );
            // The original handler is captured before being replaced, so the wrapper still returns
            // the same answer and only records the query.
            var answer = Server.Routes["version.json"];
            Server.Routes["version.json"] = ( request, folder ) => { Queries.Enqueue( request.Url.Query ); return answer( request, folder ); };
            Updater.baseURL = Server.Url + "files/terraria/";
            // On unload Server is disposed and the tree deleted; an IOException from the delete is
            // swallowed.
            AppDomain.CurrentDomain.DomainUnload += ( s, e ) =>
            {
                Server.Dispose();
                try { Directory.Delete( Root, true ); } catch( IOException ) { }
            };
        }

        /// <summary>What the stand-in serves for one file of one version and edition.</summary>
        public static string Served( string version, string type, string file ) => version + "/" + type + "/" + file;

        static void Write( string path, string text )
        {
            // Creates parent folders first, since the nested version/edition/path folders do not
            // exist yet.
            Directory.CreateDirectory( Path.GetDirectoryName( path ) );
            File.WriteAllText( path, text );
        }

        /// <summary>
        /// Port 0 lets the OS choose an unused loopback port; the probe is stopped so Server can
        /// bind that port.
        /// </summary>
        static int FreePort()
        {
            var probe = new TcpListener( IPAddress.Loopback, 0 );
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// The update window, started once (as the program starts it) with the config in place. Its start in a
        /// fresh test process also starts Mono's Windows Forms (code compiled on first use, the display, fonts),
        /// which on a busy machine, as a first run is while it still compiles the client, can take minutes: the
        /// one window is waited for, never started again.
        /// </summary>
        public static UpdateForm Window
        {
            get
            {
                if( form != null )
                    return form;
                // thread is set on the first call only, so a call after a timed-out wait waits
                // again on the same window instead of starting a second one.
                if( thread == null )
                {
                    // Written before the form is built, so the window starts from ConfigJson.
                    File.WriteAllText( Config.updateConfigFile, ConfigJson );
                    thread = new Thread( () =>
                    {
                        var f = new UpdateForm();
                        f.Shown += ( s, e ) => shown.Set();
                        Application.Run( f );
                    } ) { IsBackground = true };
                    // Windows Forms needs an STA thread; Application.Run gives the form its
                    // message loop here, and OnUi marshals calls onto it.
                    thread.SetApartmentState( ApartmentState.STA );
                    thread.Start();
                }
                Assert.True( shown.Wait( TimeSpan.FromMinutes( 5 ) ), "the update window did not open" );
                form = UpdateForm.instance;
                // form is already assigned, so Get's default owner returns it instead of
                // re-entering this getter; an enabled comboBoxRusVer is taken as the end of
                // startup loading.
                Until( () => Get<ComboBox>( "comboBoxRusVer" ).Enabled );
                return form;
            }
        }

        /// <summary>
        /// Reads a private instance field by reflection and casts it; a wrong name makes GetField
        /// return null and the call throw NullReferenceException.
        /// </summary>
        public static T Get<T>( string field, object owner = null ) where T : Control
        {
            owner = owner ?? Window;
            return (T)owner.GetType().GetField( field, BindingFlags.Instance | BindingFlags.NonPublic ).GetValue( owner );
        }

        /// <summary>
        /// Control.Invoke runs read on the UI thread and blocks until it returns; the object result
        /// is cast back to T.
        /// </summary>
        public static T OnUi<T>( Func<T> read ) => (T)Window.Invoke( read );

        public static void OnUi( Action act ) => Window.Invoke( act );

        /// <summary>
        /// Each item is cast to string, so the combo must hold strings only.
        /// </summary>
        public static string[] Items( string combo ) => OnUi( () => Get<ComboBox>( combo ).Items.Cast<string>().ToArray() );

        /// <summary>
        /// condition runs on the calling thread every 50 ms, and the test fails once ms (20 s by
        /// default) have passed without it turning true.
        /// </summary>
        public static void Until( Func<bool> condition, int ms = 20000 )
        {
            var end = DateTime.Now.AddMilliseconds( ms );
            while( !condition() )
            {
                Assert.True( DateTime.Now < end, "timed out" );
                Thread.Sleep( 50 );
            }
        }
    }

    /// <summary>Answers each message box as a user would and keeps its text for the test.</summary>
    static class Dialogs
    {
        /// <summary>The answer to the next Yes/No boxes.</summary>
        public static DialogResult YesNo = DialogResult.Yes;
        /// <summary>
        /// Texts of answered boxes in click order; Next takes one with a 20 s timeout, and Clear
        /// drops leftovers so a test sees only its own boxes.
        /// </summary>
        static readonly BlockingCollection<string> shown = new BlockingCollection<string>();

        static Dialogs()
        {
            // The watcher starts the first time any Dialogs member is used; boxes already open
            // then are found by its first scan.
            new Thread( Watch ) { IsBackground = true }.Start();
        }

        public static string Next()
        {
            Assert.True( shown.TryTake( out string text, 20000 ), "no message box was shown" );
            return text;
        }

        public static void Clear()
        {
            while( shown.TryTake( out _ ) ) { }
        }

        static void Watch()
        {
            // A box stays in OpenForms until its posted click runs, so without this set it would
            // be clicked and queued again on the next scan.
            var answered = new HashSet<Form>();
            while( true )
            {
                Thread.Sleep( 50 );
                Form[] forms;
                // OpenForms can change while it is copied; that scan is skipped and retried 50 ms
                // later.
                try { forms = Application.OpenForms.Cast<Form>().ToArray(); }
                catch( InvalidOperationException ) { continue; }
                // Message boxes are recognised by the type name MessageBoxForm and read through
                // its private fields msgbox_text and buttons.
                foreach( var box in forms.Where( f => f.GetType().Name == "MessageBoxForm" && f.IsHandleCreated && f.Visible && !answered.Contains( f ) ) )
                {
                    var fields = BindingFlags.Instance | BindingFlags.NonPublic;
                    string text = (string)box.GetType().GetField( "msgbox_text", fields ).GetValue( box );
                    var buttons = (Button[])box.GetType().GetField( "buttons", fields ).GetValue( box );
                    // The button labelled with YesNo's name (Yes or No) is chosen; a box without
                    // one gets OK.
                    var button = buttons.FirstOrDefault( b => b != null && b.Text == YesNo.ToString() )
                        ?? buttons.First( b => b != null && b.Text == "OK" );
                    answered.Add( box );
                    // The click is posted to the box's thread, so the watcher never waits for the
                    // box to close.
                    box.BeginInvoke( new Action( button.PerformClick ) );
                    shown.Add( text );
                }
            }
        }
    }
}
