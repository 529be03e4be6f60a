// The replacement ARDI server: the web API on HTTP and LAN discovery on UDP, answering from the site folder.
// It listens on 127.0.0.1 only.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace ArdiServer
{
    public class Server : IDisposable
    {
        public int WebPort = 80, DataPort = 8079, CollabPort = 8895, MumblePort = 6632, DiscoveryPort = 19250, VoicePort = 1229;
        public readonly Site Site;
        public readonly LiveData Live;
        public readonly History History;
        readonly Scenes360 scenes;
        readonly Collab collab;
        readonly HttpListener http = new HttpListener(), data = new HttpListener();
        UdpClient discovery;
        readonly CancellationTokenSource stop = new CancellationTokenSource();
        // authcode -> user name
        readonly ConcurrentDictionary<string, string> sessions = new ConcurrentDictionary<string, string>();

        public Server(string siteFolder)
        {
            Site = new Site(siteFolder);
            Live = new LiveData(Path.Combine(siteFolder, "live.csv"));
            History = new History(Path.Combine(siteFolder, "history.csv"));
            scenes = new Scenes360(Site);
            collab = new Collab(Site);
        }

        public void Start()
        {
            http.Prefixes.Add("http://127.0.0.1:" + WebPort + "/");
            http.Start();
            Task.Run(() => Serve(http, Route));
            data.Prefixes.Add("http://127.0.0.1:" + DataPort + "/");
            data.Start();
            Task.Run(() => Serve(data, DataRoute));
            discovery = new UdpClient(new IPEndPoint(IPAddress.Loopback, DiscoveryPort));
            Task.Run(Discover);
            collab.Start(CollabPort, VoicePort);
        }

        public void Dispose()
        {
            stop.Cancel();
            foreach (HttpListener l in new[] { http, data })
                try { l.Stop(); l.Close(); } catch (Exception) { }
            discovery?.Close();
            collab.Dispose();
        }

        async Task Serve(HttpListener listener, Func<string, HttpListenerRequest, Reply> route)
        {
            while (!stop.IsCancellationRequested)
            {
                HttpListenerContext c;
                try { c = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(c, route));
            }
        }

        // Answers "ACK|data port|web port" to a discovery packet that names this server: 5, 200, 100, name length, name.
        async Task Discover()
        {
            while (!stop.IsCancellationRequested)
            {
                UdpReceiveResult r;
                try { r = await discovery.ReceiveAsync(); }
                catch (Exception) { return; }
                byte[] b = r.Buffer;
                if (b.Length < 4 || b[0] != 5 || b[1] != 200 || b[2] != 100 || b.Length < 4 + b[3]) continue;
                if (Encoding.ASCII.GetString(b, 4, b[3]) != "ARDI") continue;
                byte[] reply = Encoding.ASCII.GetBytes("ACK|" + DataPort + "|" + WebPort);
                await discovery.SendAsync(reply, reply.Length, r.RemoteEndPoint);
            }
        }

        void Handle(HttpListenerContext c, Func<string, HttpListenerRequest, Reply> route)
        {
            string path = c.Request.Url.AbsolutePath;
            Reply reply;
            try { reply = route(path, c.Request); }
            catch (Exception e) { reply = new Reply(500, "<error>" + SecurityElement.Escape(e.Message) + "</error>"); }
            c.Response.StatusCode = reply.Status;
            c.Response.ContentType = reply.Type;
            c.Response.ContentLength64 = reply.Body.Length;
            try { c.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length); c.Response.Close(); }
            catch (Exception) { }
        }

        public class Reply
        {
            public int Status;
            public string Type = "text/xml";
            public byte[] Body;
            public Reply(int status, string xml) { Status = status; Body = Encoding.UTF8.GetBytes(xml); }
        }

        Reply Route(string path, HttpListenerRequest request)
        {
            // A sub-site's address is /s/<site>/...: the same site data, under the sub-site's name.
            string subsite = null;
            if (path.StartsWith("/s/"))
            {
                int slash = path.IndexOf('/', 3);
                subsite = slash < 0 ? path.Substring(3) : path.Substring(3, slash - 3);
                path = slash < 0 ? "/" : path.Substring(slash);
            }
            if (path == "/api/connect") return Connect(subsite);
            if (path == "/api/getardetails") return AssetDetails(request.QueryString["asset"]);
            if (path.StartsWith("/api/360/") || path == "/api/getmaps")
            {
                Dictionary<string, string> f = Form(request);
                string Arg(string key) { return f.TryGetValue(key, out string v) ? v : request.QueryString[key]; }
                switch (path.ToLowerInvariant())
                {
                    case "/api/360/getscenes": return new Reply(200, scenes.GetScenes(Arg("environment")));
                    case "/api/360/camerasearch": return new Reply(200, scenes.Search(Arg("query")));
                    case "/api/360/assets": return new Reply(200, scenes.Assets(Arg("idlist")));
                    case "/api/360/route": return new Reply(200, scenes.Route(Arg("from"), Arg("to")));
                    case "/api/360/getalerts": return new Reply(200, scenes.Alerts(Arg("id")));
                    case "/api/getmaps": return new Reply(200, scenes.Maps(Arg("id")));
                }
            }
            if (path == "/api/getenvironments") return new Reply(200, "<environments>" + string.Concat(Site.All("environments/asset").Cast<XmlElement>().Select(e => e.OuterXml)) + "</environments>");
            if (path == "/clients") return Clients(request.QueryString["platform"], request.QueryString["client"]);
            if (path == "/api/auth") return Auth(Form(request));
            if (path == "/api/getconfiguration") return Configuration();
            if (path.StartsWith("/api/getuserpersistent")) return Persistent(request.QueryString["apicode"]);
            if (path == "/api/ve/getadditional") return Additional(request.QueryString["prop"]);
            if (path == "/api/gethistorybulk") return HistoryBulk(Form(request));
            if (path == "/share/getusersettings") return new Reply(200, collab.GetSettings(request.QueryString["user"]));
            if (path == "/share/setusersettings") { collab.SetSettings(Form(request)); return new Reply(200, "<ok />"); }
            return StaticFile(path);
        }

        Reply HistoryBulk(Dictionary<string, string> f)
        {
            DateTime Time(string key) { return DateTime.ParseExact(f[key], "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal); }
            string value(string key, string otherwise) { return f.TryGetValue(key, out string v) && v != "" ? v : otherwise; }
            if (!f.ContainsKey("points") || !f.ContainsKey("start") || !f.ContainsKey("end")) return new Reply(400, "<error>points, start and end are needed</error>");
            Reply r = new Reply(200, History.Query(f["points"], Time("start"), Time("end"), value("context", "1"), value("function", "interp"), int.Parse(value("grain", "-1"))));
            r.Type = "text/plain";
            return r;
        }

        // One asset's details from the site, each live value filled in from the live data.
        Reply AssetDetails(string id)
        {
            XmlElement asset = Site.All("assets/asset").Cast<XmlElement>().FirstOrDefault(a => a.SelectSingleNode("id")?.InnerText == id);
            if (asset == null) return new Reply(200, "<error><message>No asset with id " + Esc(id) + "</message></error>");
            XmlElement copy = (XmlElement)asset.CloneNode(true);
            foreach (XmlElement p in copy.SelectNodes("properties/property"))
                foreach (XmlElement v in p.SelectNodes("*[@node]"))
                    v.InnerText = Live.GetValue(p.GetAttribute("source") + ":" + p.GetAttribute("id") + ":" + v.GetAttribute("node")) ?? "^";
            return new Reply(200, copy.OuterXml);
        }

        // The newest client build for a platform and client name.
        Reply Clients(string platform, string client)
        {
            StringBuilder b = new StringBuilder("<clients>");
            foreach (XmlElement c in Site.All("clients/client"))
                if (c.GetAttribute("platform") == platform && c.GetAttribute("client") == client) b.Append(c.OuterXml);
            return new Reply(200, b.Append("</clients>").ToString());
        }

        // Every asset's current value of one property (live codes are asset:property:node).
        Reply Additional(string prop)
        {
            StringBuilder b = new StringBuilder("<additional prop=\"" + Esc(prop) + "\">");
            foreach (KeyValuePair<string, string> v in Live.Values())
            {
                string[] code = v.Key.Split(':');
                if (code.Length == 3 && code[1] == prop)
                    b.Append("<value asset=\"").Append(Esc(code[0])).Append("\" node=\"").Append(Esc(code[2])).Append("\">").Append(Esc(v.Value)).Append("</value>");
            }
            return new Reply(200, b.Append("</additional>").ToString());
        }

        // A file of the site folder (scripts, scene XML, images, audio), never outside it.
        Reply StaticFile(string path)
        {
            string root = Path.GetFullPath(Site.Folder);
            string file = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(path).TrimStart('/')));
            if (!file.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(file))
                return new Reply(404, "<error>Not found: " + SecurityElement.Escape(path) + "</error>");
            Reply r = new Reply(200, "") { Body = File.ReadAllBytes(file) };
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".png": r.Type = "image/png"; break;
                case ".jpg": r.Type = "image/jpeg"; break;
                case ".ogg": r.Type = "audio/ogg"; break;
                case ".xml": r.Type = "text/xml"; break;
                default: r.Type = "application/octet-stream"; break;
            }
            return r;
        }

        // The live-data service, and its admin calls that stand for the plant.
        Reply DataRoute(string path, HttpListenerRequest request)
        {
            string id = request.QueryString["id"];
            switch (path)
            {
                case "/subscribe":
                    Form(request).TryGetValue("codes", out string codes);
                    return new Reply(200, Live.Subscribe(codes ?? ""));
                case "/update":
                    string changes = Live.Update(id);
                    return changes == null ? new Reply(404, "<response><error>Unknown subscription</error></response>") : new Reply(200, changes);
                case "/unsubscribe":
                    return Live.Unsubscribe(id) ? new Reply(200, "<response><ok /></response>") : new Reply(404, "<response><error>Unknown subscription</error></response>");
                case "/admin/set":
                    Live.SetValue(request.QueryString["code"], request.QueryString["value"]);
                    return new Reply(200, "<response><ok /></response>");
                case "/admin/event":
                    Live.Event(request.QueryString["code"], request.QueryString["value"]);
                    return new Reply(200, "<response><ok /></response>");
            }
            return new Reply(404, "<error>Not found: " + SecurityElement.Escape(path) + "</error>");
        }

        static Dictionary<string, string> Form(HttpListenerRequest request)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            if (!request.HasEntityBody) return form;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString((eq < 0 ? pair : pair.Substring(0, eq)).Replace('+', ' '));
                form[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return form;
        }

        internal static string Esc(string s) { return SecurityElement.Escape(s ?? ""); }

        Reply Connect(string subsite)
        {
            XmlNodeList sites = Site.All("sites/site");
            XmlElement sub = sites.Cast<XmlElement>().FirstOrDefault(e => e.GetAttribute("url") == subsite);
            if (subsite != null && sub == null) return new Reply(404, "<error>No site " + Esc(subsite) + "</error>");
            StringBuilder b = new StringBuilder("<ardi>");
            b.Append("<name>").Append(Esc(sub == null ? Site.Text("name") : sub.InnerText)).Append("</name>");
            b.Append("<authrequired>").Append(Esc(Site.Text("authrequired"))).Append("</authrequired>");
            if (sub == null && sites.Count > 0)
            {
                b.Append("<sites>");
                foreach (XmlElement s in sites) b.Append("<site url=\"").Append(Esc(s.GetAttribute("url"))).Append("\">").Append(Esc(s.InnerText)).Append("</site>");
                b.Append("</sites>");
            }
            b.Append("<services>");
            b.Append("<service name=\"web\" port=\"").Append(WebPort).Append("\" />");
            b.Append("<service name=\"data\" port=\"").Append(DataPort).Append("\" />");
            b.Append("<service name=\"collab\" port=\"").Append(CollabPort).Append("\" defaultgroup=\"")
             .Append(Esc(((XmlElement)Site.Root.SelectSingleNode("collab"))?.GetAttribute("defaultgroup"))).Append("\" />");
            b.Append("<service name=\"mumble\" port=\"").Append(MumblePort).Append("\" />");
            b.Append("</services><settings>");
            foreach (XmlElement s in Site.All("settings/setting"))
                b.Append("<setting name=\"").Append(Esc(s.GetAttribute("name"))).Append("\">").Append(Esc(s.InnerText)).Append("</setting>");
            // No licence server stands behind the replacement: its licence always refuses.
            b.Append("<setting name=\"license_error\">No licence server</setting>");
            b.Append("</settings></ardi>");
            return new Reply(200, b.ToString());
        }

        Reply Auth(Dictionary<string, string> form)
        {
            form.TryGetValue("username", out string name);
            form.TryGetValue("password", out string password);
            XmlElement user = string.IsNullOrEmpty(name) ? null : Site.User(name);
            if (user == null || user.GetAttribute("password") != password)
                return new Reply(200, "<auth><error>Invalid username or password</error></auth>");
            string code = Guid.NewGuid().ToString("N");
            sessions[code] = name;
            return new Reply(200, "<auth><authcode>" + code + "</authcode><level>" + Esc(user.GetAttribute("level")) + "</level></auth>");
        }

        // The user behind a signed request, or null.
        public string UserOf(string apicode)
        {
            return apicode != null && sessions.TryGetValue(apicode, out string name) ? name : null;
        }

        Reply Configuration()
        {
            StringBuilder b = new StringBuilder("<configuration><properties>");
            foreach (XmlElement p in Site.All("properties/property")) b.Append(p.OuterXml);
            b.Append("</properties><relationships>");
            foreach (XmlElement r in Site.All("relationships/relationship")) b.Append(r.OuterXml);
            b.Append("</relationships></configuration>");
            return new Reply(200, b.ToString());
        }

        // A signed request gets its user's data; an unsigned one, the anonymous user's (none).
        Reply Persistent(string apicode)
        {
            string name = UserOf(apicode);
            if (apicode != null && name == null) return new Reply(401, "<error>Unknown apicode</error>");
            if (name == null) return new Reply(200, "<persistent />");
            XmlNode data = Site.User(name).SelectSingleNode("persistent");
            return new Reply(200, "<persistent user=\"" + Esc(name) + "\">" + (data == null ? "" : data.InnerXml) + "</persistent>");
        }
    }
}
