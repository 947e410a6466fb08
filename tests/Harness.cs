using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the player's scene and frame loop the way a user would.</summary>
public static class Harness
{
    static Server.Program server;

    /// <summary>Clears the engine (and, unless keepPrefs, the stored PlayerPrefs) and builds the named scene with the player's own scene code.</summary>
    public static void Load(string scene = null, bool keepPrefs = false)
    {
        if (!keepPrefs) { Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.GetTempFileName()); }
        Engine.Reset();
        Engine.UseRealTime = false;
        Player.Start(scene);
    }

    /// <summary>Starts a fresh replacement asset server on free ports of 127.0.0.1; returns "127.0.0.1:WEBPORT".</summary>
    public static string StartServer()
    {
        if (server != null) server.Stop();
        server = Server.Program.Start(new[] { "--web", FreePort().ToString(), "--data", FreePort().ToString(), "--collab", FreePort().ToString() });
        return "127.0.0.1:" + server.WebPort;
    }

    public static Server.Program Site { get { return server; } }

    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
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

    /// <summary>A site asset as the environment builder leaves it: named, with an Identity, a renderer and a collider.</summary>
    public static GameObject Asset(string name, int id, Vector3 pos)
    {
        var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        go.name = name;
        go.transform.position = pos;
        var i = go.AddComponent<Identity>();
        i.Name = name; i.ARDIID = id; i.Searchable = true;
        return go;
    }

    /// <summary>An object by path or name, active or not, as the player's press and send lines find it.</summary>
    public static GameObject Find(string path) { return Player.Find(path); }
}
