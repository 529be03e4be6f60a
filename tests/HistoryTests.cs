/*
 * Tests the historian playback against a local test server. Historian connects a client, binds one
 * SharedVariable to a server key, and waits for the first live value, 18.5. Enabling the historian
 * pauses the live source. The tests then fetch instants, spans, comparisons and recordings and
 * wait for the variable to show each result. Times are passed to the client in local time and
 * built from a UTC base, so InIndia checks that the conversion holds off UTC.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// History playback against the replacement server's historian (site/history.csv: 2026-12-01 00:00-01:00 UTC every 5 minutes).
public class HistoryTests
{
    /// <summary>
    /// The first instant covered by the server's history data, used as the base for every cursor
    /// time.
    /// </summary>
    static readonly DateTime Midnight = new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc);

    static ARDIHistoryPlayback Historian(ArdiServer.Server s, out SharedVariable temp, out DynamicServerSource dss)
    {
        // Runs game time ten times faster so that Scene.Until waits cover more playback.
        ARDIServer c = Scene.Client("ArdiClient", "--server", "127.0.0.1:" + s.WebPort);
        Time.timeScale = 10f;
        dss = c.GetComponent<DynamicServerSource>();
        temp = Scene.Var("Pump", "Temperature", "");
        temp.Format = "{0:0.0}";
        dss.AddData(temp, "101:1:measurement", true);
        SharedVariable local = temp;
        // Returning only after the first live value arrives ensures that later changes to temp
        // come from history.
        Assert.True(Scene.Until(() => local.Value == "18.5"));
        return c.GetComponent<ARDIHistoryPlayback>();
    }

    [Fact]
    public void TheHistorianPausesLiveDataAndEscapeResumesIt()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            ARDIHistoryPlayback h = Historian(s, out _, out DynamicServerSource dss);
            h.EnableHistorian();
            // Enabling the historian pauses the live source and leaves the status waiting until a
            // time is chosen. Escaped resumes live data, like DisableHistorian.
            Assert.True(dss.Paused);
            Assert.Equal(ARDIHistoryPlayback.HistorianStatus.waiting, h.Status);
            h.Escaped();
            Assert.False(dss.Paused);
            h.EnableHistorian();
            Assert.True(dss.Paused);
            h.DisableHistorian();
            Assert.Equal(ARDIHistoryPlayback.HistorianStatus.live, h.Status);
            Assert.False(dss.Paused);
        }
    }

    // Runs a test with the machine's clock in India (UTC+5:30): the client's times are local, the history's UTC.
    static void InIndia(Action test)
    {
        // TZ is read only after the cache is cleared. Both the setting and the clearing are undone
        // in finally, so a failing test leaves no zone behind.
        string was = Environment.GetEnvironmentVariable("TZ");
        Environment.SetEnvironmentVariable("TZ", "Asia/Kolkata");
        TimeZoneInfo.ClearCachedData();
        try { test(); }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", was);
            TimeZoneInfo.ClearCachedData();
        }
    }

    [Fact]
    public void AnInstantIsInterpolatedAndPlaybackMovesOn() { InIndia(InstantAndPlayback); }

    static void InstantAndPlayback()
    {
        // Confirms the zone switch worked, so a pass here proves the local-to-UTC conversion
        // rather than a UTC machine.
        Assert.Equal(TimeSpan.FromHours(5.5), TimeZoneInfo.Local.BaseUtcOffset);
        using (ArdiServer.Server s = Scene.Server())
        {
            ARDIHistoryPlayback h = Historian(s, out SharedVariable temp, out _);
            h.EnableHistorian();
            // A cursor halfway between samples gives an interpolated value. GetSnapshot reports
            // the same value under the bound key.
            h.SetCursor(Midnight.AddMinutes(7.5).ToLocalTime());
            Assert.True(Scene.Until(() => temp.Value == "15"));
            Assert.Equal("15", h.GetSnapshot()["101:1:measurement"]);

            h.Mode = ARDIHistoryPlayback.HistorianMode.playback;
            h.SetPlaybackSpeed(120f);
            // One frame with ] held doubles the playback speed, from 120 to 240.
            Input.down.Add(KeyCode.RightBracket);
            Scene.Frames(1);
            Input.down.Clear();
            Assert.Equal(240f, h.PlaybackSpeed);
            // Playback advances the cursor on its own until the value reaches 23, by which point
            // the view time is past 25 minutes.
            Assert.True(Scene.Until(() => temp.AsFloat >= 23f));
            Assert.True(h.CurrentViewTime > Midnight.AddMinutes(25).ToLocalTime());
        }
    }

    [Fact]
    public void ASpanTakesTheMaximumOverTheRange()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            ARDIHistoryPlayback h = Historian(s, out SharedVariable temp, out _);
            h.EnableHistorian();
            h.CurrentViewTime = Midnight.ToLocalTime();
            // 3600 seconds from the view time covers the whole hour, and the max range type yields
            // 24.
            h.FetchSpan(3600, ARDIHistoryPlayback.RangeType.max);
            Assert.True(Scene.Until(() => temp.Value == "24"));
        }
    }

    [Fact]
    public void AComparisonShowsTheDifferenceBetweenTwoTimes()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            ARDIHistoryPlayback h = Historian(s, out SharedVariable temp, out _);
            h.EnableHistorian();
            h.Pause();
            h.SetCursor(Midnight.AddMinutes(30).ToLocalTime());
            Assert.True(Scene.Until(() => temp.Value == "24"));
            // The comparison switches the display to differential mode, so the variable shows a
            // difference rather than the value at 30 minutes.
            h.EnableComparison(1, Midnight.AddMinutes(10).ToLocalTime());
            Assert.True(h.Comparing);
            Assert.True(h.GetComponent<DisplayModeBase>().Differential);
            Assert.True(Scene.Until(() => temp.Value == "-8"));

            // Scrubbing moves both instants; another context is compared at the instant given.
            h.SetCursor(Midnight.AddMinutes(45).ToLocalTime());
            // Moving the cursor recomputes the difference. Enabling context 2 at 25 minutes
            // replaces the first comparison.
            Assert.True(Scene.Until(() => temp.Value == "1"));
            h.EnableComparison(2, Midnight.AddMinutes(25).ToLocalTime());
            Assert.True(Scene.Until(() => temp.Value == "6"));
            h.DisableComparison();
            Assert.False(h.GetComponent<DisplayModeBase>().Differential);
            Assert.False(h.Comparing);
        }
    }

    [Fact]
    public void LiveValuesAreComparedWithAnEarlierInstantUntilTheComparisonEnds() { InIndia(LiveComparison); }

    static void LiveComparison()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            ARDIHistoryPlayback h = Historian(s, out SharedVariable temp, out _);
            h.EnableHistorian();
            h.CurrentViewTime = Midnight.AddMinutes(10).ToLocalTime();
            h.FetchInstant();
            Assert.True(Scene.Until(() => temp.Value == "16"));
            h.DisableHistorian();

            // Set while live, the comparison turns the status to livecomparison. The two results
            // (18.5 → −10.5 and 30 → 1) both come from subtracting 29 from the live value.
            h.SetComparisonTime(Midnight.AddMinutes(30).ToLocalTime());
            h.SetComparisonContext(2);
            Assert.True(Scene.Until(() => h.Status == ARDIHistoryPlayback.HistorianStatus.livecomparison));
            Assert.Equal("-10.5", temp.Value);
            s.Live.SetValue("101:1:measurement", "30");
            Assert.True(Scene.Until(() => temp.Value == "1"));
            h.DisableComparison();
            Assert.Equal(ARDIHistoryPlayback.HistorianStatus.live, h.Status);
            // Ending the comparison returns the status to live and shows the raw live value, 30.
            Assert.True(Scene.Until(() => temp.Value == "30"));
        }
    }

    [Fact]
    public void HistoryIsRecordedAndARecordingPlaysBack()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            ARDIHistoryPlayback h = Historian(s, out SharedVariable temp, out _);
            DataChangeRecorder rec = h.GetComponent<DataChangeRecorder>();
            // The session name becomes part of the recorded file name. Stopping the recording
            // leaves the file with a line holding the key and the value 20.
            DataChangeRecorder.BeginSession("Shift");
            rec.Recording = true;
            h.EnableHistorian();
            h.SetCursor(Midnight.AddMinutes(20).ToLocalTime());
            Assert.True(Scene.Until(() => temp.Value == "20"));
            rec.Recording = false;
            string history = rec.Filename;
            Assert.Contains("Shift", history);
            Assert.EndsWith("_History.csv", history);
            Assert.Contains(",101:1:measurement,20", File.ReadAllText(history));

            // Zeroing the value first means that seeing 20 again can only come from the replay.
            temp.Set("0");
            URLButton replay = new GameObject("Replay").AddComponent<URLButton>();
            replay.URL = "{file://" + history;
            // A file URL in braces is replayed inside the client, so no outside URL is opened.
            Assert.Null(Scene.OpenedURL(replay.OpenURL));
            Assert.True(Scene.Until(() => temp.Value == "20"));
        }
    }
}
