/*
 * Writes exception reports to Errors.txt in the settings folder and keeps the ten most recent in
 * memory. LogOnce filters out repeats and then hands off to LogException, which appends a
 * timestamped entry to the file and trims the in-memory list; Recent returns a copy of that list.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace IxbeLia.Core
{
    public static class ClientLog
    {
        public static string ErrorLogPath = Path.Combine(ClientSettings.IxbeLiaFolder, "Errors.txt");
        private static readonly HashSet<string> _logged = new HashSet<string>();
        private static readonly List<(DateTime when, string report)> _recent = new List<(DateTime, string)>();

        public static void LogOnce(Exception ex)
        {
            // The key joins the type name, the message and the first stack line. With no stack
            // trace, it is just the type name plus the message.
            string key = ex.GetType().Name + ex.Message + ex.StackTrace?.Split('\n')[0];
            lock (_logged)
            {
                // Once more than 200 keys are stored, every later call returns here, even for an
                // exception not seen before.
                if (_logged.Count > 200 || !_logged.Add(key))
                    return;
            }
            try
            {
                // Write failures are swallowed, so LogOnce never throws. The key stays recorded,
                // so the same exception is not tried again.
                LogException(ex);
            }
            catch {}
        }

        // Exceptions logged this session, oldest first.
        public static List<(DateTime when, string report)> Recent
        {
            get { lock (_recent) return new List<(DateTime, string)>(_recent); }
        }

        public static void LogException(Exception ex)
        {
            if (ex is System.Threading.ThreadAbortException)
                return;
            string report = ex.ToString();
            lock (_recent)
            {
                _recent.Add((DateTime.Now, report));
                // Adding an eleventh report drops the oldest, so at most ten are kept.
                if (_recent.Count > 10)
                    _recent.RemoveAt(0);
            }
            // The file is opened for appending, and any IO exception here reaches the caller.
            using (StreamWriter output = new StreamWriter(ErrorLogPath, true))
            {
                output.WriteLine(DateTime.Now);
                output.WriteLine(report);
                output.WriteLine("");
            }
        }
    }
}
