using System;

/// <summary>
/// Starts the game: builds the scene, then reads one command a line from standard input.
/// Options: --prefs PATH (the saved-progress file, default game.prefs), --seed TEXT (a fixed
/// level seed instead of one from the clock).
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        string prefs = "game.prefs", seed = null;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--prefs") prefs = args[++i];
            else if (args[i] == "--seed") seed = args[++i];
        }
        GameHost host = new GameHost(prefs, seed, Console.Out);
        string line;
        while ((line = Console.ReadLine()) != null && host.Execute(line)) { }
    }
}
