// Stand-in for the game exe that the update server hands out: the updaters start it after an
// update, and it only tells that it was started (on the console and in game-started.txt).
using System;
using System.IO;

namespace GameStandIn
{
    static class Program
    {
        static void Main( string[] args )
        {
            string line = "Game stand-in started in " + Environment.CurrentDirectory;
            Console.WriteLine( line );
            File.AppendAllText( "game-started.txt", line + Environment.NewLine );
        }
    }
}
