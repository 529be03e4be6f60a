using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Test helper: one scene at a time, as Unity would load it; the engine stand-in is global.
public static class Scene
{
    static Scene()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "ardi-tests-" + Guid.NewGuid().ToString("N"));
    }

    // Clears what the last test left and returns a new active object.
    public static GameObject New(string name)
    {
        Player.Reset();
        DataCore.Core = null;
        Input.down.Clear();
        return new GameObject(name);
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Player.Frame();
    }
}
