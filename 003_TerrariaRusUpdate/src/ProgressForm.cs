/*
 * Shows update progress as a bar and the current file name. Every close is cancelled; a user close
 * that is confirmed with Yes also cancels the update and hides the form.
 */
using System.Windows.Forms;

namespace TerrariaRusUpdate
{
	public partial class ProgressForm : Form
	{
		public static ProgressForm instance;
		public ProgressForm()
		{

			instance = this;
			InitializeComponent();
		}
		public void ProgressChanged( int percentage, string file )
		{
			// The bar keeps its default 0–100 range, so a value outside it throws.
			progressBar1.Value = percentage;
			labelFile.Text = "Файл: " + file;
		}
		
		private void ProgressForm_FormClosing( object sender, FormClosingEventArgs e )
		{
			if( e.CloseReason == CloseReason.UserClosing )
			{
				if( MessageBox.Show( "Вы хотите отменить обновление?", "Обновление", MessageBoxButtons.YesNo ) == DialogResult.Yes )
				{
					Updater.CancelUpdate();
					this.Hide();
					e.Cancel = true;
				}
				else
					e.Cancel = true;
			}
			else
				e.Cancel = true;
		}
	}
}
