/*
 * Lets the user choose a client type (Steam, GOG or server), a game version filter and a
 * translation version, then passes these choices to Updater.InstallRus. The constructor loads
 * Config, shows the installed version and asks Updater for the version list. The list arrives
 * later through SetVersions, which stores it in versions, fills both combo boxes and enables the
 * controls. The three radio handlers and the game-version handler all rebuild the lists from
 * versions, keeping the earlier choice when it is still offered, so versions must be set before
 * any of them runs.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace TerrariaRusUpdate
{
    public partial class UpdateForm : Form
    {
        /// <summary>
        /// Set only by SetVersions and read by every handler that rebuilds the lists.
        /// </summary>
        Versions versions;
        public static UpdateForm instance;
        string lastSteam;
        string lastGOG;
        string lastServer;
        public UpdateForm()
        {
            instance = this;
            InitializeComponent();

            // Config.c must be filled before the version label and the request below read
            // clientVersion and clientType.
            Config.Load();

            if( string.IsNullOrEmpty(Config.c.clientVersion) )
                labelCurVer.Text = "неизвестно";
            else
                labelCurVer.Text = Config.c.clientVersion;

            // The version list comes back through Invoke, which needs the window's handle: made
            // here, so a slow start of the window doesn't lose the list.
            CreateHandle();
            Updater.GetLastVersions( Config.c.clientType, Config.c.clientVersion, true );

            Updater.RegisterEvents();
        }
        /// <summary>
        /// Runs once the version list is known. The translation list built here holds Steam entries
        /// only, but it is rebuilt for the checked client type when the game selection is set
        /// below.
        /// </summary>
        public void SetVersions( Versions vers )
        {
            versions = vers;

            if( radioButtonSteam.Checked )
                labelLastVer.Text = versions.lastSteam;
            else if( radioButtonGOG.Checked )
                labelLastVer.Text = versions.lastGOG;
            else
                labelLastVer.Text = versions.lastServer;

            comboBoxGameVer.Items.Clear();
            comboBoxRusVer.Items.Clear();

            comboBoxGameVer.Items.Add( "Любая" );
            
            // The game list takes the game version of every entry, whatever its client type, and
            // adds each one only once.
            foreach( var i in versions.versions )
            {
                if( !comboBoxGameVer.Items.Contains( i.Value.game ) )
                    comboBoxGameVer.Items.Add( i.Value.game );
                if( i.Value.Steam )
                    comboBoxRusVer.Items.Add( i.Key );
            }

            // Moving the selection to "Любая" raises SelectedIndexChanged, which refills
            // comboBoxRusVer for the checked client type. The next line then picks its last entry,
            // or -1 when the list is empty.
            comboBoxGameVer.SelectedIndex = 0;
            comboBoxRusVer.SelectedIndex = comboBoxRusVer.Items.Count - 1;

            // From here the handlers can run, because versions is now set.
            comboBoxGameVer.Enabled = true;
            comboBoxRusVer.Enabled = true;
            radioButtonSteam.Enabled = true;
            radioButtonGOG.Enabled = true;
            radioButtonServer.Enabled = true;
            checkBoxServer.Enabled = true;
            buttonUpdate.Enabled = true;
        }

        /// <summary>
        /// Rebuilds both lists for the checked client type without a "Любая" entry. It then
        /// restores the earlier game and translation choices only when they still appear.
        /// </summary>
        void UpdateClientRus()
        {
            string gameVer = (string)comboBoxGameVer.SelectedItem;
            string rusVer = (string)comboBoxRusVer.SelectedItem;
            comboBoxGameVer.Items.Clear();
            comboBoxRusVer.Items.Clear();
            foreach( var i in versions.versions )
            {
                if( (radioButtonSteam.Checked && i.Value.Steam) || (radioButtonGOG.Checked && i.Value.GOG) || (radioButtonServer.Checked && i.Value.Server) )
                {
                    comboBoxRusVer.Items.Add( i.Key );
                    if( !comboBoxGameVer.Items.Contains( i.Value.game ) )
                        comboBoxGameVer.Items.Add( i.Value.game );
                }
            }
            if( comboBoxGameVer.Items.Contains( gameVer ) )
                comboBoxGameVer.SelectedIndex = comboBoxGameVer.Items.IndexOf( gameVer );
            if( comboBoxRusVer.Items.Contains( rusVer ) )
                comboBoxRusVer.SelectedIndex = comboBoxRusVer.Items.IndexOf( rusVer );
        }
        private void buttonCancel_Click( object sender, EventArgs e )
        {
            // Ends the whole process at once with exit code 0.
            Environment.Exit( 0 );
        }

        private void buttonUpdate_Click( object sender, EventArgs e )
        {
            // Steam is the fallback when neither of the other radio buttons is checked.
            string clientType = "Steam";
            if( radioButtonGOG.Checked )
                clientType = "GOG";
            else if( radioButtonServer.Checked )
                clientType = "Server";
            // The text shown in comboBoxRusVer is passed as the chosen translation version.
            Updater.InstallRus( Config.c.clientVersion, comboBoxRusVer.Text, clientType, checkBoxServer.Checked );
        }

		private void linkLabelLanviVex_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
		{
			Process.Start( "http://lanvivex.example" );
		}

		/// <summary>
		/// Runs on both checking and unchecking; only the newly checked state rebuilds the lists,
		/// keeping entries flagged Steam.
		/// </summary>
		private void radioButtonSteam_CheckedChanged( object sender, EventArgs e )
        {
            if( radioButtonSteam.Checked )
            {
                // The texts are saved before Clear, because clearing drops the current selection.
                string selGV = comboBoxGameVer.Text;
                string selRV = comboBoxRusVer.Text;
                labelLastVer.Text = versions.lastSteam;
                comboBoxGameVer.Items.Clear();
                comboBoxRusVer.Items.Clear();
                comboBoxGameVer.Items.Add( "Любая" );
                foreach( var i in versions.versions )
                {
                    if( i.Value.Steam )
                    {
                        if( !comboBoxGameVer.Items.Contains( i.Value.game ) )
                            comboBoxGameVer.Items.Add( i.Value.game );
                        comboBoxRusVer.Items.Add( i.Key );
                    }
                }
                // Setting the game index raises SelectedIndexChanged, which refills comboBoxRusVer
                // filtered by that game, so the check below looks at the filtered list. For
                // example, if selRV is not offered for Steam, the selection falls back to the last
                // entry.
                if( comboBoxGameVer.Items.Contains( selGV ) )
                    comboBoxGameVer.SelectedIndex = comboBoxGameVer.Items.IndexOf( selGV );
                else
                    comboBoxGameVer.SelectedIndex = 0;
                if( comboBoxRusVer.Items.Contains( selRV ) )
                    comboBoxRusVer.SelectedIndex = comboBoxRusVer.Items.IndexOf( selRV );
                else
                    comboBoxRusVer.SelectedIndex = comboBoxRusVer.Items.Count - 1;
            }
        }

        /// <summary>
        /// Works like the Steam handler, but keeps entries flagged GOG.
        /// </summary>
        private void radioButtonGOG_CheckedChanged( object sender, EventArgs e )
        {
            if( radioButtonGOG.Checked )
            {
                string selGV = comboBoxGameVer.Text;
                string selRV = comboBoxRusVer.Text;
                labelLastVer.Text = versions.lastGOG;
                comboBoxGameVer.Items.Clear();
                comboBoxRusVer.Items.Clear();
                comboBoxGameVer.Items.Add( "Любая" );
                foreach( var i in versions.versions )
                {
                    if( i.Value.GOG )
                    {
                        if( !comboBoxGameVer.Items.Contains( i.Value.game ) )
                            comboBoxGameVer.Items.Add( i.Value.game );
                        comboBoxRusVer.Items.Add( i.Key );
                    }
                }
                if( comboBoxGameVer.Items.Contains( selGV ) )
                    comboBoxGameVer.SelectedIndex = comboBoxGameVer.Items.IndexOf( selGV );
                else
                    comboBoxGameVer.SelectedIndex = 0;
                if( comboBoxRusVer.Items.Contains( selRV ) )
                    comboBoxRusVer.SelectedIndex = comboBoxRusVer.Items.IndexOf( selRV );
                else
                    comboBoxRusVer.SelectedIndex = comboBoxRusVer.Items.Count - 1;
            }
        }

        /// <summary>
        /// Works like the Steam handler for entries flagged Server, and also disables
        /// checkBoxServer while this type is checked.
        /// </summary>
        private void radioButtonServer_CheckedChanged( object sender, EventArgs e )
        {
            if( radioButtonServer.Checked )
            {
                string selGV = comboBoxGameVer.Text;
                string selRV = comboBoxRusVer.Text;
                labelLastVer.Text = versions.lastServer;
                checkBoxServer.Enabled = false;
                comboBoxGameVer.Items.Clear();
                comboBoxRusVer.Items.Clear();
                comboBoxGameVer.Items.Add( "Любая" );
                foreach( var i in versions.versions )
                    if( i.Value.Server )
                    {
                        if( !comboBoxGameVer.Items.Contains( i.Value.game ) )
                            comboBoxGameVer.Items.Add( i.Value.game );
                        comboBoxRusVer.Items.Add( i.Key );
                    }
                if( comboBoxGameVer.Items.Contains( selGV ) )
                    comboBoxGameVer.SelectedIndex = comboBoxGameVer.Items.IndexOf( selGV );
                else
                    comboBoxGameVer.SelectedIndex = 0;
                if( comboBoxRusVer.Items.Contains( selRV ) )
                    comboBoxRusVer.SelectedIndex = comboBoxRusVer.Items.IndexOf( selRV );
                else
                    comboBoxRusVer.SelectedIndex = comboBoxRusVer.Items.Count - 1;
            }
            else
            {
                // Runs when the server type becomes unchecked, setting checkBoxServer back to
                // enabled and checked.
                checkBoxServer.Enabled = true;
                checkBoxServer.Checked = true;
            }
        }

        /// <summary>
        /// Refills comboBoxRusVer with entries for the checked client type whose key starts with
        /// the selected game version, or with all of them for "Любая". For example, with game 1.3
        /// chosen, key 1.3.5 is kept and 1.2.4 is dropped. The old choice is kept if it is still
        /// present; otherwise the last entry is selected.
        /// </summary>
        private void comboBoxGameVer_SelectedIndexChanged( object sender, EventArgs e )
        {
            string selectedText = comboBoxRusVer.Text;
            comboBoxRusVer.Items.Clear();
            foreach( var i in versions.versions )
            {
                if( (string)comboBoxGameVer.Items[comboBoxGameVer.SelectedIndex] == "Любая" || i.Key.StartsWith( (string)comboBoxGameVer.Items[comboBoxGameVer.SelectedIndex] ) )
                {
                    if( radioButtonSteam.Checked && i.Value.Steam )
                        comboBoxRusVer.Items.Add( i.Key );
                    if( radioButtonGOG.Checked && i.Value.GOG )
                        comboBoxRusVer.Items.Add( i.Key );
                    if( radioButtonServer.Checked && i.Value.Server )
                        comboBoxRusVer.Items.Add( i.Key );
                }
            }
            if( comboBoxRusVer.Items.Contains( selectedText ) )
                comboBoxRusVer.SelectedIndex = comboBoxRusVer.Items.IndexOf( selectedText );
            else
                comboBoxRusVer.SelectedIndex = comboBoxRusVer.Items.Count - 1;
        }

        /// <summary>
        /// Sets Config.c.checkUpdate from the Yes or No answer and saves the config in either case.
        /// </summary>
        public void AskAutoUpdate()
        {
            DialogResult result = MessageBox.Show( "Вы хотите чтобы при запуске Террарии автоматически проверялись обновления русификатора?", "Проверка обновлений", MessageBoxButtons.YesNo );
            if( result == DialogResult.Yes )
                Config.c.checkUpdate = true;
            else if( result == DialogResult.No )
                Config.c.checkUpdate = false;
            Config.Save();
        }

        private void buttonSettings_Click( object sender, EventArgs e )
        {
            AskAutoUpdate();
        }        
    }
}
