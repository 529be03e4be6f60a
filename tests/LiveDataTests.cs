/*
 * Tests DynamicServerSource against a local ArdiServer.Server whose Live object sets point values,
 * raises events and counts subscribers. Follow starts a client aimed at the server's web port,
 * waits for it to connect, and registers a SharedVariable named Temperature for a point code. The
 * tests then change values or events on the server, or suspend, clear or retarget the source, and
 * poll with Scene.Until for the variables and subscriber counts to follow.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LiveDataTests
{
    // A connected client with one live variable on an asset object.
    static SharedVariable Follow(ArdiServer.Server s, string code, out DynamicServerSource dss, bool animate = false)
    {
        // The client is pointed at the server's web port on the loopback address.
        ARDIServer c = Scene.Client("ArdiClient", "--server", "127.0.0.1:" + s.WebPort);
        // Game time runs twenty times faster for the rest of the test.
        Time.timeScale = 20f;
        Assert.True(Scene.Until(() => c.Connected));
        dss = c.GetComponent<DynamicServerSource>();
        SharedVariable v = new GameObject("Pump").AddComponent<SharedVariable>();
        v.Name = "Temperature";
        // The animate flag is passed through to AddData, for the animation test.
        dss.AddData(v, code, animate);
        return v;
    }

    [Fact]
    public void ASubscribedValueFollowsThePlant()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            SharedVariable v = Follow(s, "101:1:measurement", out DynamicServerSource dss);
            // 18.5 is the value the server holds for this point before any change.
            Assert.True(Scene.Until(() => v.Value == "18.5"));
            s.Live.SetValue("101:1:measurement", "19.25");
            Assert.True(Scene.Until(() => v.Value == "19.25"));
            // The getters read the latest value by code, both as a float and as a string, and the
            // snapshot maps each followed code to its current value.
            Assert.Equal(19.25f, dss.GetAsFloat("101:1:measurement"));
            Assert.Equal("19.25", dss.GetAsString("101:1:measurement"));
            Assert.Equal(new Dictionary<string, string> { { "101:1:measurement", "19.25" } }, dss.GetSnapshot());

            dss.RemoveData(v, "101:1:measurement");
            // Removing the only variable on the code ends the subscription, and the server's count
            // drops to zero.
            Assert.True(Scene.Until(() => s.Live.Subscribers == 0));
        }
    }

    [Fact]
    public void OutOfBandMessagesReachTheHandlers()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            Follow(s, "101:1:measurement", out DynamicServerSource dss);
            List<string> got = new List<string>();
            // The handler gets the event type and code; the test records them as "type=code".
            dss.RegisterOOBHandler((type, code) => { got.Add(type + "=" + code); return true; });
            // The wait for Subscribed makes sure the server event is sent only once the client is
            // listening.
            Assert.True(Scene.Until(() => dss.Subscribed));
            s.Live.Event("alarm", "101");
            Assert.True(Scene.Until(() => got.Count > 0));
            Assert.Equal("alarm=101", got[0]);
            dss.InjectEvent("scene", "4");
            // InjectEvent reaches the handler during the call, so got[1] is checked right away.
            Assert.Equal("scene=4", got[1]);
        }
    }

    [Fact]
    public void APausedFeedStopsAndResumes()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            SharedVariable v = Follow(s, "101:1:measurement", out DynamicServerSource dss);
            Assert.True(Scene.Until(() => v.Value == "18.5"));
            // Suspend and Resume are static, and suspending drops the server-side subscription.
            DynamicServerSource.Suspend();
            Assert.True(Scene.Until(() => s.Live.Subscribers == 0));
            s.Live.SetValue("101:1:measurement", "30");
            Scene.Frames(30);
            // Thirty frames pass while the value on the server is 30, and the variable keeps 18.5.
            Assert.Equal("18.5", v.Value);
            DynamicServerSource.Resume();
            // Resuming subscribes again and picks up the value set during the pause.
            Assert.True(Scene.Until(() => v.Value == "30"));

            // Clear removes every followed point and its subscription, leaving DataList empty.
            dss.Clear();
            Assert.True(Scene.Until(() => s.Live.Subscribers == 0));
            Assert.Empty(dss.DataList);

            // Paused while its first subscription is on its way, a feed still resumes.
            v = Follow(s, "101:1:measurement", out dss);
            Scene.Frames(1);
            DynamicServerSource.Suspend();
            // The suspension lasts 300 ms of wall time plus two frames before the resume.
            System.Threading.Thread.Sleep(300);
            Scene.Frames(2);
            DynamicServerSource.Resume();
            Assert.True(Scene.Until(() => v.Value == "30"));
        }
    }

    [Fact]
    public void ChangingContextMovesTheSubscription()
    {
        using (ArdiServer.Server s = Scene.Server())
        using (ArdiServer.Server other = Scene.Server())
        {
            SharedVariable v = Follow(s, "101:1:measurement", out DynamicServerSource dss);
            Assert.True(Scene.Until(() => v.Value == "18.5"));
            other.Live.SetValue("101:1:measurement", "-4");
            // The data port is cast to short for ChangeContext.
            dss.ChangeContext("127.0.0.1", (short)other.DataPort);
            Assert.True(Scene.Until(() => v.Value == "-4"));
            // Moving to the other server drops the subscription on the first.
            Assert.True(Scene.Until(() => s.Live.Subscribers == 0));

            // A context with no live-data service is reported as an error.
            dss.ChangeContext("127.0.0.1", (short)Scene.FreePort());
            Assert.True(Scene.Until(() => dss.Stat == DynamicServerSource.Status.Error));
        }
    }

    [Fact]
    public void InjectedValuesReachEveryPropertyOfThePoint()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            SharedVariable v = Follow(s, "101:1:measurement", out DynamicServerSource dss);
            SharedVariable w = new GameObject("Panel").AddComponent<SharedVariable>();
            // Two variables follow the same code, and each injected value reaches both.
            dss.AddData(w, "101:1:measurement");
            Assert.True(Scene.Until(() => w.Value == "18.5"));
            // Inject writes at once, with no wait: the float 7.5 shows as "7.5", and a plain
            // string such as "off" is passed through as it is.
            dss.Inject("101:1:measurement", 7.5f);
            Assert.Equal("7.5", v.Value);
            dss.Inject("101:1:measurement", "off");
            Assert.Equal("off", w.Value);
        }
    }

    [Fact]
    public void AnimatedValuesPassThroughTheValuesBetween()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            SharedVariable v = Follow(s, "101:2:measurement", out DynamicServerSource dss, true);
            // AnimateIncoming makes incoming values move toward their target over time instead of
            // jumping.
            dss.AnimateIncoming = true;
            Assert.True(Scene.Until(() => v.AsFloat == 342f));
            // Normal speed lets the animation span many polls.
            Time.timeScale = 1f;
            s.Live.SetValue("101:2:measurement", "442");
            List<float> seen = new List<float>();
            Assert.True(Scene.Until(() => { seen.Add(v.AsFloat); return v.AsFloat == 442f; }));
            // At least one polled value lies strictly between the old value 342 and the new value
            // 442.
            Assert.Contains(seen, f => f > 342f && f < 442f);
        }
    }
}
