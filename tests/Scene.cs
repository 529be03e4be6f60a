using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Test helper: one scene at a time, as Unity would load it; the engine stand-in is global.
public static class Scene
{
    static Scene()
    {
        // Fixed-point values such as "12.3" and "18.5" are formatted and parsed with '.' whatever
        // the machine's culture is.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // What the scripts keep in the user's documents goes to a folder of the tests'.
        Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("ardi-home").FullName);
    }

    // Clears what the last test left (objects, saved preferences) and returns a new active object.
    public static GameObject New(string name)
    {
        // Each test sets its own time scale, core and input, so all of them go back to their
        // defaults before the next scene is built.
        Player.Reset();
        Time.timeScale = 1f;
        DataCore.Core = null;
        Input.down.Clear();
        // A new folder for every test, so preferences one test saves are never read by the next.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "ardi-tests-" + Guid.NewGuid().ToString("N"));
        return new GameObject(name);
    }

    // The client's core scene as the start builds it, started with these command-line arguments.
    public static ARDIServer Client(params string[] args)
    {
        New("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        ARDIServer server = CoreScene.Build().GetComponent<ARDIServer>();
        // No arguments reach the client as null, not as an empty array.
        server.TestLineArgs = args.Length == 0 ? null : args;
        return server;
    }

    // The core scene with no server to find.
    public static ARDIServer Offline()
    {
        ARDIServer c = Client();
        c.Passive = true;
        return c;
    }

    // A live variable on a new object, in the registry.
    public static SharedVariable Var(string obj, string name, string value)
    {
        SharedVariable v = new GameObject(obj).AddComponent<SharedVariable>();
        v.Name = name;
        v.Value = value;
        (InteractionSystem.ISys ? InteractionSystem.ISys : UnityEngine.Object.FindObjectOfType<InteractionSystem>()).UpdateListUnder(v.gameObject);
        return v;
    }

    // A child object, a UI element as the prefabs' parts are.
    public static GameObject Child(GameObject parent, string name, params Type[] types)
    {
        // RectTransform is always added, whatever types the caller gives.
        GameObject g = new GameObject(name, types.Append(typeof(RectTransform)).ToArray());
        g.transform.SetParent(parent.transform);
        return g;
    }

    // What the program printed, its errors too, while the action ran.
    public static string Log(Action action)
    {
        TextWriter was = Console.Out, wasError = Console.Error;
        StringWriter log = new StringWriter();
        // Output and error share one writer, and Synchronized serialises writes that come from
        // more than one thread.
        TextWriter both = TextWriter.Synchronized(log);
        Console.SetOut(both);
        Console.SetError(both);
        try { action(); }
        finally { Console.SetOut(was); Console.SetError(wasError); }
        return log.ToString();
    }

    // What Application.OpenURL was asked to open while the action ran, or null.
    public static string OpenedURL(Action action)
    {
        // "OpenURL: " is 9 characters long, so Substring(9) keeps only the address.
        foreach (string line in Log(action).Split('\n'))
            if (line.StartsWith("OpenURL: ")) return line.Substring(9).Trim();
        return null;
    }

    public static void Frames(int count)
    {
        // A count of zero or less runs no frame.
        for (int i = 0; i < count; i++) Player.Frame();
    }

    // Runs frames until the condition holds; false after the time is up.
    public static bool Until(Func<bool> condition, float seconds = 10f)
    {
        Stopwatch w = Stopwatch.StartNew();
        while (w.Elapsed.TotalSeconds < seconds)
        {
            Player.Frame();
            // The condition is tested only after a frame, so one frame always runs first when time
            // remains.
            if (condition()) return true;
            // Lets other threads, such as the server and downloads, work between frames.
            Thread.Sleep(5);
        }
        return false;
    }

    /// <summary>
    /// Starts between 20000 and 24999 by process id, so two test runs tend to use different ranges.
    /// For example, pid 12345 starts at 22345.
    /// </summary>
    static int lowPort = 20000 + Environment.ProcessId % 5000;

    // A free port, never given twice in a run, below the system's ephemeral ports (the client keeps some ports in a short).
    public static int FreePort()
    {
        while (true)
        {
            // Keeping the port below short.MaxValue (32767) lets it fit a short. A port already in
            // use makes Start throw, and the next one is tried.
            TcpListener l = new TcpListener(IPAddress.Loopback, lowPort++ % short.MaxValue);
            try { l.Start(); }
            catch (SocketException) { continue; }
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            // The listener is closed so the caller can bind the port itself.
            l.Stop();
            return port;
        }
    }

    // The replacement ARDI server with its example site, on free ports of this machine (or the ones given).
    public static ArdiServer.Server Server(int discoveryPort = 0, int voicePort = 0)
    {
        // Each port comes from FreePort, so no two of them are the same. Discovery and voice
        // ports, when given, are used as they are.
        ArdiServer.Server s = new ArdiServer.Server(Path.Combine(AppContext.BaseDirectory, "site"))
        {
            WebPort = FreePort(), DataPort = FreePort(), CollabPort = FreePort(), MumblePort = FreePort(), VoicePort = voicePort == 0 ? FreePort() : voicePort,
            DiscoveryPort = discoveryPort == 0 ? FreePort() : discoveryPort
        };
        s.Start();
        return s;
    }
}
