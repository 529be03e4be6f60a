// The replacement ARDI server's 360° viewer calls: scenes, camera search, hotspot assets, routes between scenes,
// alerts in a scene and the floor-plan maps, all from the site's <scenes360>, <alerts>, <maps> and scene files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace ArdiServer
{
    public class Scenes360
    {
        readonly Site site;
        public Scenes360(Site site) { this.site = site; }

        IEnumerable<XmlElement> Scenes { get { return site.All("scenes360/scene").Cast<XmlElement>(); } }

        // The ids of a scene's hotspots, from its panorama file.
        public List<string> Hotspots(XmlElement scene)
        {
            XmlDocument d = new XmlDocument();
            d.Load(Path.Combine(site.Folder, scene.GetAttribute("p2vr").TrimStart('/')));
            return d.SelectNodes("//hotspot/id").Cast<XmlNode>().Select(n => n.InnerText).ToList();
        }

        string NameOf(string id)
        {
            XmlElement scene = Scenes.FirstOrDefault(s => s.GetAttribute("id") == id);
            if (scene != null) return scene.GetAttribute("name");
            return site.Root.SelectSingleNode("assets/asset[id='" + id.Replace("'", "") + "']/name")?.InnerText
                ?? site.Root.SelectSingleNode("maps/asset[@id='" + id.Replace("'", "") + "']/@name")?.Value;
        }

        public string GetScenes(string environment)
        {
            StringBuilder b = new StringBuilder("<scenes>");
            foreach (XmlElement s in Scenes.Where(s => environment == null || s.GetAttribute("environment") == environment))
                b.Append("<scene><id>").Append(s.GetAttribute("id")).Append("</id><name>").Append(Server.Esc(s.GetAttribute("name")))
                 .Append("</name><p2vr>").Append(Server.Esc(s.GetAttribute("p2vr"))).Append("</p2vr><image>").Append(Server.Esc(s.GetAttribute("image")))
                 .Append("</image><position>").Append(Server.Esc(s.GetAttribute("position"))).Append("</position></scene>");
            return b.Append("</scenes>").ToString();
        }

        // "#id": the scenes that show that asset, each named "From <scene>" (a camera looking at the asset); otherwise
        // scenes whose name, or whose assets' names, hold the text.
        public string Search(string query)
        {
            query = query ?? "";
            StringBuilder b = new StringBuilder("<scenes>");
            foreach (XmlElement s in Scenes)
            {
                List<string> shown = Hotspots(s);
                string lookat = null;
                if (query.StartsWith("#")) lookat = shown.Contains(query.Substring(1)) ? query.Substring(1) : null;
                else if (s.GetAttribute("name").IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0) lookat = "";
                else lookat = shown.FirstOrDefault(h => (NameOf(h) ?? "").IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0);
                if (lookat == null) continue;
                b.Append("<scene><id>").Append(s.GetAttribute("id")).Append("</id><name>").Append(query.StartsWith("#") ? "From " : "").Append(Server.Esc(s.GetAttribute("name"))).Append("</name>");
                if (lookat != "") b.Append("<lookatid>").Append(lookat).Append("</lookatid>");
                b.Append("</scene>");
            }
            return b.Append("</scenes>").ToString();
        }

        public string Assets(string idlist)
        {
            StringBuilder b = new StringBuilder("<assets>");
            foreach (string id in (idlist ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string name = NameOf(id);
                if (name == null) continue;
                bool scene = Scenes.Any(s => s.GetAttribute("id") == id);
                b.Append("<asset lookup=\"").Append(Server.Esc(id)).Append("\" id=\"").Append(Server.Esc(id)).Append("\"").Append(scene ? " scene=\"yes\"" : "")
                 .Append(">").Append(Server.Esc(name)).Append("</asset>");
            }
            return b.Append("</assets>").ToString();
        }

        // The shortest walk from scene to scene over the link hotspots.
        public string Route(string from, string to)
        {
            Dictionary<string, string> came = new Dictionary<string, string> { { from, null } };
            Queue<string> next = new Queue<string>(new[] { from });
            while (next.Count > 0 && !came.ContainsKey(to))
            {
                XmlElement scene = Scenes.FirstOrDefault(s => s.GetAttribute("id") == next.Peek());
                string at = next.Dequeue();
                if (scene == null) continue;
                foreach (string link in Hotspots(scene).Where(h => Scenes.Any(s => s.GetAttribute("id") == h)))
                    if (!came.ContainsKey(link)) { came[link] = at; next.Enqueue(link); }
            }
            List<string> walk = new List<string>();
            for (string at = came.ContainsKey(to) ? to : null; at != null; at = came[at]) walk.Insert(0, at);
            return "<route>" + string.Concat(walk.Select(p => "<point id=\"" + Server.Esc(p) + "\" />")) + "</route>";
        }

        public string Alerts(string sceneId)
        {
            XmlElement scene = Scenes.FirstOrDefault(s => s.GetAttribute("id") == sceneId);
            List<string> shown = scene == null ? new List<string>() : Hotspots(scene);
            return "<alerts>" + string.Concat(site.All("alerts/alert").Cast<XmlElement>().Where(a => shown.Contains(a.GetAttribute("asset"))).Select(a => a.OuterXml)) + "</alerts>";
        }

        // The floor plans of an environment, or of the environment that holds an asset: the asset's own level is
        // the current one, so the map opens where the asset is.
        public string Maps(string id)
        {
            XmlElement maps = (XmlElement)site.Root.SelectSingleNode("maps");
            XmlElement asset = (XmlElement)maps?.SelectSingleNode("asset[@id='" + (id ?? "").Replace("'", "") + "']");
            if (maps == null || (asset == null && maps.GetAttribute("environment") != id)) return "<maps />";
            XmlElement answer = (XmlElement)maps.CloneNode(true);
            XmlNodeList levels = answer.SelectNodes("map");
            for (int i = 0; asset != null && i < levels.Count; i++)
                if (i + 1 == int.Parse(asset.GetAttribute("onlevel"))) ((XmlElement)levels[i]).SetAttribute("current", "yes");
                else ((XmlElement)levels[i]).RemoveAttribute("current");
            return answer.OuterXml;
        }
    }
}
