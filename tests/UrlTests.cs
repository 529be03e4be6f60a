/*
 * Checks what URLButton does for each kind of link, and how VEAssetHierarchy resolves paths. Press
 * runs OpenURL inside Scene.OpenedURL, which returns a URL only if the program printed an
 * "OpenURL: " line. A null result therefore means no browser link was opened, and each prefixed
 * link is judged by its effect on the scene.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class UrlTests
{
    static string Press(URLButton b) { return Scene.OpenedURL(b.OpenURL); }

    static URLButton Button(string url)
    {
        URLButton b = new GameObject("Link").AddComponent<URLButton>();
        b.URL = url;
        return b;
    }

    [Fact]
    public void EachPrefixDoesItsOwnJobAndOnlyPlainLinksOpen()
    {
        ARDIServer c = Scene.Offline();
        Scene.Frames(1);
        SharedVariable run = Scene.Var("Pump", "Run", "0");
        Switch sw = run.gameObject.AddComponent<Switch>();
        sw.VariableName = "Pump.Run";
        Scene.Frames(1);

        // A # link runs the named interaction on the button's Origin; the Switch on Pump.Run sets
        // it to 1.
        URLButton interact = Button("#Turn On");
        interact.Origin = run.gameObject;
        Assert.Null(Press(interact));
        Assert.Equal("1", run.Value);

        // A % link runs the rest of the text as inline script steps, here setting Pump.Run to 5.
        Assert.Null(Press(Button("%<option name=\"manualfade\"/><setproperty target=\"Pump.Run\" amount=\"5\"/>")));
        Assert.True(Scene.Until(() => run.Value == "5"));

        string file = Path.Combine(Path.GetTempPath(), "ardi-" + Guid.NewGuid().ToString("N") + ".xml");
        File.WriteAllText(file, "<script><option name=\"manualfade\"/><setproperty target=\"Pump.Run\" amount=\"6\"/></script>");
        // An & link runs the script file at that path, setting Pump.Run to 6.
        Assert.Null(Press(Button("&" + file)));
        Assert.True(Scene.Until(() => run.Value == "6"));
        File.Delete(file);

        GameObject pump = new GameObject("Pump 101");
        pump.AddComponent<Identity>().ARDIID = 101;
        pump.transform.position = new Vector3(10, 0, 10);
        // The index is refreshed after the pump is created, so a + link with its ARDIID turns the
        // camera toward it.
        SearchIndex.Refresh();
        Assert.Null(Press(Button("+101")));
        Transform cam = Camera.main.transform;
        Assert.True(Scene.Until(() => Vector3.Angle(cam.forward, pump.transform.position - cam.position) < 1f));

        Assert.Equal("http://example.org/manual", Press(Button("http://example.org/manual")));
    }

    [Fact]
    public void ASignedLinkCarriesTheAuthCode()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            s.Site.Root.SelectSingleNode("authrequired").InnerText = "yes";
            // Credentials ride in the --server argument, and the site now demands sign-in, so
            // LoggedIn must become true first.
            ARDIServer c = Scene.Client("ArdiClient", "--server", "admin:letmein@127.0.0.1:" + s.WebPort);
            Assert.True(Scene.Until(() => c.LoggedIn));
            URLButton b = Button("http://127.0.0.1/report");
            b.UseSSO = true;
            // The client's AuthCode is appended as an apicode query to the signed link.
            Assert.Equal("http://127.0.0.1/report?apicode=" + c.AuthCode, Press(b));
        }
    }
}

public class PathTests
{
    [Fact]
    public void AssetPathsResolveByNameParentSearchAndId()
    {
        Scene.Offline();
        GameObject env = new GameObject("Environment");
        GameObject dob = new GameObject("Dynamic Object Base");
        dob.transform.SetParent(env.transform);
        GameObject pump = new GameObject("Pump");
        pump.transform.SetParent(dob.transform);
        pump.AddComponent<Identity>().ARDIID = 101;
        GameObject motor = new GameObject("Motor");
        motor.transform.SetParent(pump.transform);
        GameObject tank = new GameObject("Tank");
        tank.transform.SetParent(dob.transform);
        tank.AddComponent<Identity>().ARDIID = 102;
        new GameObject("Motor").transform.SetParent(tank.transform);

        // Names match regardless of case. Two objects are named Motor, and the path picks the one
        // under Pump.
        Assert.Same(motor, VEAssetHierarchy.Find("/pump/MOTOR"));
        Assert.Same(dob, VEAssetHierarchy.Find("/Pump/.."));
        // A * search is expected to give the pump's motor, not the tank's.
        Assert.Same(motor, VEAssetHierarchy.Find("*motor"));
        Assert.Same(tank, VEAssetHierarchy.Find("#102"));
        Assert.Same(motor, VEAssetHierarchy.Find("#101/Motor"));
        Assert.Same(motor, VEAssetHierarchy.Find("Motor", pump));
        // A missing last part gives null rather than a partial match.
        Assert.Null(VEAssetHierarchy.Find("/Pump/Valve"));
    }
}
