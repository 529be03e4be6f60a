/*
 * Tests the escape stack kept by Escapable, which escapes the newest entry first, either through
 * the Escape key read in a frame or through Escape(). Each test builds a fresh component with
 * Start. The stack is reached through static members, so the order of pushes inside a test sets
 * the expected log. Once the stack is empty, the component's OnLastEscape option decides what a
 * further escape does.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class EscapeTests
{
    class Panel : EscapableAction
    {
        public List<string> Log;
        public string Name;
        public void Escaped() { Log.Add(Name); }
    }

    /// <summary>
    /// Runs one frame after adding the component so its startup code has run before any entry is
    /// pushed.
    /// </summary>
    static Escapable Start(Escapable.EscapeOptions last)
    {
        Escapable esc = Scene.New("DataCore").AddComponent<Escapable>();
        esc.OnLastEscape = last;
        Scene.Frames(1);
        return esc;
    }

    [Fact]
    public void TheEscapeKeyClosesTheNewestPanelFirst()
    {
        Start(Escapable.EscapeOptions.none);
        List<string> log = new List<string>();
        Escapable.AddEscapable(new Panel { Log = log, Name = "filter" });
        Escapable.AddEscapable(new Panel { Log = log, Name = "history" });

        // The key press held for one frame escapes only the newest panel, history. The later
        // Escape() takes filter, so the log reads history, filter.
        Input.down.Add(KeyCode.Escape);
        Scene.Frames(1);
        Input.down.Clear();
        Escapable.Escape();

        Assert.Equal(new[] { "history", "filter" }, log);
    }

    [Fact]
    public void AddingAnActionTwiceEscapesTheOldEntryOrDropsIt()
    {
        Start(Escapable.EscapeOptions.none);
        List<string> log = new List<string>();
        Panel p = new Panel { Log = log, Name = "p" };
        Escapable.AddEscapable(p);
        // With false, the second add of p leaves the earlier entry unescaped, so nothing is
        // logged. With true, the earlier entry is escaped and logs p exactly once.
        Escapable.AddEscapable(p, false);
        Assert.Empty(log);
        Escapable.AddEscapable(p, true);
        Assert.Equal(new[] { "p" }, log);
    }

    [Fact]
    public void AKeyedEntryIsRemovedOnlyWithItsKey()
    {
        Start(Escapable.EscapeOptions.none);
        Panel p = new Panel { Log = new List<string>(), Name = "p" };
        Escapable.AddEscapable(p, "map");
        // A removal under a different key leaves the entry in place.
        Escapable.RemoveEscapable(p, "other");
        Assert.True(Escapable.Contains(p, "map"));
        Escapable.Escape();
        // Escape records the key of the entry it took, and p no longer counts as on the stack.
        Assert.Equal("map", Escapable.EscapeKey);
        Assert.False(Escapable.Contains(p));
    }

    [Fact]
    public void TheEscapeButtonDrawsOnATallScreen()
    {
        Start(Escapable.EscapeOptions.none).EscButtonTexture = new Texture2D(64, 32);
        Escapable.AddEscapable(new Panel { Log = new List<string>(), Name = "p" });
        // A portrait screen of 720 by 1280. Screen is static, so the finally block restores 1280
        // by 720 for later tests.
        Screen.width = 720;
        Screen.height = 1280;
        string log;
        try { log = Scene.Log(() => Scene.Frames(1)); }
        finally { Screen.width = 1280; Screen.height = 720; }
        Assert.DoesNotContain("Exception", log);
    }

    [Fact]
    public void EscapeWithNothingOpenQuitsOrLoadsItsScene()
    {
        Start(Escapable.EscapeOptions.exitapplication);
        Escapable.Escape();
        Assert.False(Player.Running);

        // With gotoscene, Left is destroyed by the load a frame later, while the DontDestroyOnLoad
        // object survives it.
        Start(Escapable.EscapeOptions.gotoscene).SceneName = "SiteSelect";
        GameObject kept = new GameObject("Kept");
        Object.DontDestroyOnLoad(kept);
        GameObject left = new GameObject("Left");
        Escapable.Escape();
        Scene.Frames(1);
        Assert.False(left);
        Assert.True(kept);
    }
}
