/*
 * Drives a client process through a poll on its title screen and checks that the chosen answer
 * reaches a local HTTP server. The test writes a poll file into the served folder, starts the
 * client with that server as its poll setting and a trace path, then clicks by label. Click finds
 * a label by polling the client's trace file through Label and Eventually, and writes click and
 * wait commands to the client's standard input. Each trace line is expected to read "x y label".
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using IxbeLia.Tests.Core;
using Terraria;
using Xunit;

namespace IxbeLia.Tests.Building
{
    public class PollTests
    {
        /// <summary>
        /// A client started with the poll server (the local stand-in) as its setting asks its question on the
        /// title screen; an option picked and sent reaches the server.
        /// </summary>
        [Fact]
        public void APollIsAskedOnTheTitleScreenAndAnswered()
        {
            HeadlessRun.Output.ToString();
            // Each run gets its own folder: the GUID in "N" form is 32 hex digits without dashes,
            // so parallel or repeated runs never share poll data or answers.
            string root = Path.Combine(HeadlessRun.Root, "poll-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "data", "api"));
            // The poll is a choice with two options, so "Copy and paste" is option 0, which the
            // choices check below expects.
            File.WriteAllText(Path.Combine(root, "data", "api", "poll.json"),
                "{ \"id\": \"tools\", \"kind\": \"choice\", \"question\": { \"en\": \"Which tool?\" }, \"options\": [ { \"en\": \"Copy and paste\" }, { \"en\": \"Picture art\" } ] }");
            string trace = Path.Combine(root, "trace.txt");
            using (var server = new UpdateServer.Server(Build.FreePort(), Path.Combine(root, "data")))
            {
                // The server URL loses its trailing slash before it goes into the client's
                // settings JSON, and the client is given the trace path that Click reads.
                Process client = Build.Client(Path.Combine(root, "save"), "{ \"PollServer\": \"" + server.Url.TrimEnd('/') + "\" }", "", trace);
                try
                {
                    // The option has to be picked before Send is clicked, or nothing would be
                    // chosen when the answer goes out.
                    Click(client, trace, "Copy and paste");
                    Click(client, trace, "Send");
                    string answers = Path.Combine(root, "data", "api", "poll", "answers.txt");
                    Assert.True(HeadlessRun.Eventually(() => File.Exists(answers)));
                    // The answer records options by index, so picking the first option reads back
                    // as [0].
                    Assert.Contains("\"choices\":[0]", File.ReadAllText(answers));
                }
                finally
                {
                    // The client is quit even when an assertion fails, before the server is
                    // disposed.
                    Build.Quit(client);
                }
            }
        }

        /// <summary>Waits until the client draws the label, then clicks on it.</summary>
        internal static void Click(Process client, string trace, string label)
        {
            string[] at = null;
            // The lambda stores the match in at as it tests it, so when polling succeeds at
            // already holds the x, y and label of that same trace line; the failure message adds
            // whether the client exited and the whole trace.
            Assert.True(Eventually(() => (at = Label(trace, label)) != null, 30),
                "Nothing on the screen reads " + label + (client.HasExited ? " (the client exited)" : "") + ": " + (File.Exists(trace) ? File.ReadAllText(trace) : "no trace"));
            // The click lands a little inside the label's recorded corner: a trace line "100 200
            // Send" gives "@click 104 206".
            client.StandardInput.WriteLine("@click " + (int.Parse(at[0]) + 4) + " " + (int.Parse(at[1]) + 6));
            client.StandardInput.WriteLine("@wait 10");
            client.StandardInput.Flush();
        }

        static string[] Label(string trace, string label)
        {
            try
            {
                // Splitting into at most three parts keeps spaces inside the label, so "10 20 Copy
                // and paste" gives ["10", "20", "Copy and paste"]; only an exact label match
                // counts, and the first one wins.
                return File.ReadAllLines(trace).Select(l => l.Split(new[] { ' ' }, 3)).FirstOrDefault(p => p.Length == 3 && p[2] == label);
            }
            catch (IOException)
            {
                // FileNotFoundException and DirectoryNotFoundException both derive from
                // IOException, so a trace that is missing or can't be read yields null and polling
                // goes on.
                return null;
            }
        }

        static bool Eventually(Func<bool> condition, int seconds)
        {
            // A condition that held once is not asked again: the trace is rewritten each frame.
            var clock = Stopwatch.StartNew();
            // The condition is checked before the time limit, so one that holds at once returns
            // true even with a limit of zero; otherwise it is tried every 50 ms until the limit
            // passes.
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds >= seconds)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
