// The start of the hosted game: options, then one command a line from standard input until
// quit or the end of input (see README for the commands).
using System;
using System.IO;

public static class Program
{
    public static int Main(string[] args)
    {
        string folder = Environment.GetEnvironmentVariable("GAME_PLAYER_DIR");
        if (string.IsNullOrEmpty(folder)) folder = "player";
        bool fresh = false;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--player" && i + 1 < args.Length) folder = args[++i];
            else if (args[i] == "--fresh") fresh = true;
            else { Console.Error.WriteLine("usage: Host [--player DIR] [--fresh]"); return 2; }
        }
        if (fresh && Directory.Exists(folder)) Directory.Delete(folder, true);

        Console.Write(HostRunner.Start(folder));
        string line;
        while (!HostRunner.Ended && (line = Console.ReadLine()) != null)
            Console.Write(HostRunner.Run(line));
        HostRunner.Stop();
        return 0;
    }
}
