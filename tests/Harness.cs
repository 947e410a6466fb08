using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the player's scene and frame loop the way a user would.</summary>
public static class Harness
{
    /// <summary>Clears the engine and builds the named scene with the player's own scene code.</summary>
    public static void Load(string scene = null)
    {
        Engine.Reset();
        Engine.UseRealTime = false;
        Player.Start(scene);
    }

    public static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Step(); }

    /// <summary>Runs an input line as the player reads it, then one frame; returns what the player prints.</summary>
    public static string Do(string line)
    {
        var output = Player.Execute(line);
        Engine.Step();
        return output;
    }

    /// <summary>Runs frames until the condition holds or the time (seconds of real time) runs out.</summary>
    public static bool Until(Func<bool> condition, double seconds = 10)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > end) return false;
            Engine.Step();
            System.Threading.Thread.Sleep(2);
        }
        return true;
    }
}
