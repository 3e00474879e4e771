/*
 * Entry point of the updater. With exactly the two arguments --updateClient and --clientType=X it
 * runs a client update through Updater.UpdateClient without a window; otherwise it opens
 * UpdateForm. Any exception that escapes is logged and shown.
 */
using System;
using System.Windows.Forms;

namespace TerrariaRusUpdate
{
    static class Program
    {
        public static string version = "1.0";

        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // For example, the arguments "--updateClient --clientType=GOG" pass "GOG" to
                // UpdateClient. Any other argument shape opens the form.
                if (args.Length == 2 && args[0] == "--updateClient" && args[1].StartsWith("--clientType="))
                    Updater.UpdateClient(args[1].Substring("--clientType=".Length));
                else
                    Application.Run(new UpdateForm());
            }
            catch (Exception ex)
            {
                DisplayException(ex);
            }
        }

        /// <summary>
        /// Swallows its own failures, so reporting an error never throws a second exception from
        /// inside a catch block.
        /// </summary>
        public static void DisplayException(Exception e)
        {
            try
            {
                // The true argument opens the log in append mode, so each error adds a timestamped
                // entry followed by a blank line.
                using (System.IO.StreamWriter log = new System.IO.StreamWriter("TerrariaRusUpdate-log.txt", true))
                {
                    log.WriteLine(DateTime.Now);
                    log.WriteLine(e);
                    log.WriteLine("");
                }
                MessageBox.Show(e.ToString(), "TerrariaRusUpdate: Error");
            }
            catch { }
        }
    }
}
