using System;
using System.Linq;

/// <summary>
/// The start: does Unity's part for the game's code. Loads TitleScene (or the scene named as the
/// first argument), then reads the typed commands of Commands, one a line, from standard input.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string scene = "TitleScene";
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--server" && i + 1 < args.Length) Game.ServerUrl = args[++i];
            else if (!args[i].StartsWith("--")) scene = args[i];
        }
        Game.Start(scene);
        string line;
        while (!Game.Ended && (line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "quit") break;
            var output = Game.Run(line);
            if (output.Length > 0) Console.WriteLine(output);
        }
        return 0;
    }
}
