using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>Runs the game through the host, as the README's start command does.</summary>
public class Play
{
    readonly StringWriter output = new StringWriter();
    public readonly GameHost Host;
    public readonly string Prefs;

    public Play(string prefs = null, string seed = "test")
    {
        Prefs = prefs ?? Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N") + ".prefs");
        Host = new GameHost(Prefs, seed, output);
    }

    public string[] Lines => output.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();

    public void Run(params string[] commands)
    {
        foreach (string c in commands) Host.Execute(c);
    }

    /// <summary>Runs frames until the condition holds, at most the given number.</summary>
    public bool Until(Func<bool> condition, int maxFrames = 3000)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (condition()) return true;
            Host.Frames(1);
        }
        return condition();
    }
}
