/*
 * Checks how an ArdiClient scene picks a server, logs in and reads the site configuration, using a
 * local test server from Scene.Server. Each test starts the server in a using block so it is
 * disposed at the end, then launches a client with command-line arguments. Because connecting
 * takes several frames, each test then polls with Scene.Until until a condition holds. The tests
 * cover the --server argument with and without user:password credentials, a saved PlayerPrefs
 * server, an InterScene server taking precedence, LAN discovery, and servers that are down or
 * answer with invalid XML.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class ConnectTests
{
    /// <summary>
    /// Treats the collaboration UI being enabled as the sign that the connection attempt has ended,
    /// whether it succeeded or not; tests use it where Connected may stay false and so cannot be
    /// awaited.
    /// </summary>
    static bool Finished(ARDIServer c) { return c.CollabUI.enabled; }

    [Fact]
    public void TheServerArgumentConnectsAndLoadsTheConfiguration()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            // The --server value is the host and the server's web port only; the other ports
            // asserted below must match the server's own, not anything given in the argument.
            ARDIServer c = Scene.Client("ArdiClient", "--server", "127.0.0.1:" + s.WebPort);
            // Waits until at least one relationship has arrived, taken as the signal that the
            // configuration download has been processed.
            Assert.True(Scene.Until(() => c.ARDIRelationships.Count > 0));

            Assert.Equal(ARDIServer.ConnectionStatus.connected, c.Connection);
            Assert.True(c.Connected);
            Assert.Equal("Riverside Water Treatment", c.FriendlyName);
            Assert.Equal("2.4", c.Settings["version"]);
            Assert.Equal(s.DataPort, c.SubscriptionPortNumber);
            Assert.Equal(s.CollabPort, c.CollabPort);
            Assert.Equal(s.MumblePort, c.MumblePort);
            Assert.Equal("127.0.0.1:" + s.WebPort, c.WebURL);
            Assert.Equal(new[] { "Temperature", "Pressure", "Flow", "Status" }, c.ARDIProperties.Select(p => p.Name));
            Assert.True(c.GetPropertyFromName("Temperature").AreaOfEffect);
            // GetPropertyFromName also accepts a numeric string, as "3" here, and not only a
            // property's name.
            Assert.True(c.GetPropertyFromName("3").Energy);
            ARDIServer.Rel pipe = c.GetRelationshipFromName("Pipe");
            Assert.Equal("Feeds", pipe.Downstream);
            // The expected colour is built from byte channels 0x33, 0x66 and 0xFF, each divided by
            // 255, with full alpha.
            Assert.Equal(new Color(0x33 / 255f, 0x66 / 255f, 1f, 1f), pipe.Colour);
            // After a successful connect the address is saved under ServerName, the key that
            // ASavedServerIsUsedAndAnInterSceneServerComesFirst sets before a client starts.
            Assert.Equal("127.0.0.1:" + s.WebPort, PlayerPrefs.GetString("ServerName"));

            // Connecting again reads the configuration afresh.
            ((System.Xml.XmlElement)s.Site.Root.SelectSingleNode("properties/property[@name='Status']")).SetAttribute("name", "State");
            // The rename was made in the server's in-memory site document, so State can only
            // appear through a fresh download; a relationship count still at 3 shows the reload
            // replaces the earlier data rather than adding to it.
            c.Connect("127.0.0.1:" + s.WebPort);
            Assert.True(Scene.Until(() => c.GetPropertyFromName("State") != null));
            Assert.Equal(new[] { "Temperature", "Pressure", "Flow", "State" }, c.ARDIProperties.Select(p => p.Name));
            Assert.Equal(3, c.ARDIRelationships.Count);
        }
    }

    /// <summary>
    /// Makes a server whose site demands authentication, by setting the authrequired element to yes
    /// before any client connects.
    /// </summary>
    static ArdiServer.Server LoginSite()
    {
        ArdiServer.Server s = Scene.Server();
        s.Site.Root.SelectSingleNode("authrequired").InnerText = "yes";
        return s;
    }

    [Fact]
    public void AGoodLoginGetsAnAuthCodeThatSignsTheApiCalls()
    {
        using (ArdiServer.Server s = LoginSite())
        {
            // Credentials go in the user:password@host:port form of the --server argument.
            ARDIServer c = Scene.Client("ArdiClient", "--server", "operator:pumps4ever@127.0.0.1:" + s.WebPort);
            // Scene.Log captures the log during the wait, so the next line can check that the
            // password is not written out while logging in; UserPersistent turning non-empty marks
            // the end of the login.
            string log = Scene.Log(() => Assert.True(Scene.Until(() => c.UserPersistent != "")));
            Assert.DoesNotContain("pumps4ever", log);
            // The saved server name keeps only host and port, without the credentials.
            Assert.Equal("127.0.0.1:" + s.WebPort, PlayerPrefs.GetString("ServerName"));

            Assert.True(c.LoggedIn);
            Assert.True(c.IsEditor);
            Assert.False(c.IsAdmin);
            // The server maps the auth code back to its user, so the code the client holds is one
            // the server issued for this login.
            Assert.Equal("operator", s.UserOf(c.AuthCode));
            Assert.Contains("position=\"0,2,-10\"", c.UserPersistent);
            // Sign appends &apicode= and the auth code to a URL that already has a query string.
            Assert.Equal("http://h/api/x?a=1&apicode=" + c.AuthCode, c.Sign("http://h/api/x?a=1"));

            string reply = null;
            // CallAPI delivers its reply through the callback on a later frame, so reply is polled
            // rather than read at once.
            c.CallAPI("getuserpersistent", r => reply = r);
            Assert.True(Scene.Until(() => reply != null));
            Assert.Contains("user=\"operator\"", reply);
        }
    }

    [Fact]
    public void ABadPasswordLeavesTheClientOutWhereLoginIsRequired()
    {
        using (ArdiServer.Server s = LoginSite())
        {
            ARDIServer c = Scene.Client("ArdiClient", "--server", "operator:wrong@127.0.0.1:" + s.WebPort);
            Assert.True(Scene.Until(() => Finished(c)));
            Assert.False(c.Connected);
            Assert.False(c.LoggedIn);
            Assert.Equal("", c.AuthCode);

            // Against the same server without credentials, the status is authrequired rather than
            // failed.
            c = Scene.Client("ArdiClient", "--server", "127.0.0.1:" + s.WebPort);
            Assert.True(Scene.Until(() => Finished(c)));
            Assert.Equal(ARDIServer.ConnectionStatus.authrequired, c.Connection);
            Assert.False(c.Connected);
            // A rejected call still invokes the callback, with null; starting reply at "none" lets
            // the wait tell a null reply from no reply yet.
            string reply = "none";
            c.CallAPI("getuserpersistent?apicode=forged", r => reply = r);
            Assert.True(Scene.Until(() => reply != "none"));
            Assert.Null(reply);
        }
    }

    [Fact]
    public void ABadPasswordStillConnectsWhereLoginIsOptional()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            // Login is optional on a default server, so a wrong password still connects but leaves
            // LoggedIn false.
            ARDIServer c = Scene.Client("ArdiClient", "--server", "operator:wrong@127.0.0.1:" + s.WebPort);
            Assert.True(Scene.Until(() => Finished(c)));
            Assert.True(c.Connected);
            Assert.False(c.LoggedIn);
        }
    }

    [Fact]
    public void ASavedServerIsUsedAndAnInterSceneServerComesFirst()
    {
        using (ArdiServer.Server s = Scene.Server())
        using (ArdiServer.Server other = Scene.Server())
        {
            // With no arguments there is no --server, so the client falls back to ServerName in
            // PlayerPrefs; the test sets it after creating the client and relies on it being read
            // on a later frame.
            ARDIServer c = Scene.Client();
            PlayerPrefs.SetString("ServerName", "127.0.0.1:" + s.WebPort);
            Assert.True(Scene.Until(() => c.Connected));
            Assert.Equal("127.0.0.1:" + s.WebPort, c.WebURL);

            c = Scene.Client();
            PlayerPrefs.SetString("ServerName", "127.0.0.1:" + s.WebPort);
            // A ServerURL set on InterScene.Get() wins over the saved ServerName, so the client
            // connects to the other server.
            InterScene.Get().ServerURL = "127.0.0.1:" + other.WebPort;
            Assert.True(Scene.Until(() => c.Connected));
            Assert.Equal("127.0.0.1:" + other.WebPort, c.WebURL);
        }
    }

    [Fact]
    public void WithNothingToGoOnTheServerIsFoundOnTheLan()
    {
        // With no argument, saved name or InterScene URL to go on, the client must find this
        // server itself; the server is given an explicit port for this test.
        using (ArdiServer.Server s = Scene.Server(19250))
        {
            ARDIServer c = Scene.Client();
            Assert.True(Scene.Until(() => c.Connection == ARDIServer.ConnectionStatus.connected));
            Assert.Equal("127.0.0.1:" + s.WebPort, c.WebURL);
        }
    }

    [Fact]
    public void AServerThatIsDownOrAnswersNonsenseFails()
    {
        // Scene.FreePort gives a port with nothing listening, so the connection is refused and the
        // status ends as failed.
        ARDIServer c = Scene.Client("ArdiClient", "--server", "127.0.0.1:" + Scene.FreePort());
        Assert.True(Scene.Until(() => c.Connection == ARDIServer.ConnectionStatus.failed));

        // A bare TCP listener on an ephemeral loopback port stands in for a web server that
        // answers 200 OK with a body that is not valid XML.
        TcpListener junk = new TcpListener(IPAddress.Loopback, 0);
        junk.Start();
        Task.Run(async () =>
        {
            using (TcpClient t = await junk.AcceptTcpClientAsync())
            {
                byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 9\r\nConnection: close\r\n\r\nnot <xml");
                NetworkStream n = t.GetStream();
                // Reads at least one byte of the request before replying, so the answer is not
                // written before the client has sent anything.
                await n.ReadAtLeastAsync(new byte[4096], 1);
                await n.WriteAsync(reply, 0, reply.Length);
            }
        });
        c = Scene.Client("ArdiClient", "--server", "127.0.0.1:" + ((IPEndPoint)junk.LocalEndpoint).Port);
        Assert.True(Scene.Until(() => c.Connection == ARDIServer.ConnectionStatus.failed));
        Assert.False(c.Connected);
        // Stops the listener once the client has given up.
        junk.Stop();
    }
}
