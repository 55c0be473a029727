/*
 * Runs a GamePlayer from the command line. Flags set the data folder, the seed and the playlists
 * file, and any other argument names a script. Each line of that script, or of standard input when
 * there is none, goes to Execute in order.
 */
using System;
using System.IO;

namespace Player
{
    public static class Program
    {
        /// <summary>dotnet run --project examples/Player -- [--data DIR] [--seed N] [--playlists FILE] [script-file]</summary>
        public static int Main(string[] args)
        {
            string data = "playerdata", playlists = null, script = null;
            int seed = 0;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data": data = args[++i]; break;
                    case "--seed": seed = int.Parse(args[++i]); break;
                    case "--playlists": playlists = Path.GetFullPath(args[++i]); break;
                    // A later bare argument replaces an earlier one, so only the last script is
                    // run.
                    default: script = args[i]; break;
                }
            }
            // Relative data and playlists paths are made absolute here, against the working
            // directory.
            GamePlayer player = new GamePlayer(Path.GetFullPath(data), seed, playlists);
            TextReader input = script != null ? new StreamReader(script) : Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                player.Execute(line);
            }
            Console.Out.Flush();
            return 0;
        }
    }
}
