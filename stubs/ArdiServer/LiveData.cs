// The replacement ARDI server's live-data service: subscriptions to point codes, answered with the values that
// changed since each subscriber's last update, and out-of-band messages. The plant is not here: values start from
// the site's live.csv and change through SetValue (the admin call /admin/set, or a line "code=value" on the console).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;

namespace ArdiServer
{
    public class LiveData
    {
        class Subscriber
        {
            public string[] Codes;
            public Dictionary<string, long> Seen = new Dictionary<string, long>();
            public List<KeyValuePair<string, string>> Messages = new List<KeyValuePair<string, string>>();
        }

        readonly object gate = new object();
        readonly Dictionary<string, KeyValuePair<string, long>> values = new Dictionary<string, KeyValuePair<string, long>>();
        readonly Dictionary<int, Subscriber> subscribers = new Dictionary<int, Subscriber>();
        long version;
        int nextId;

        public LiveData(string csv)
        {
            if (!File.Exists(csv)) return;
            foreach (string line in File.ReadLines(csv).Skip(1))
            {
                int comma = line.LastIndexOf(',');
                if (comma > 0) SetValue(line.Substring(0, comma).Trim(), line.Substring(comma + 1).Trim());
            }
        }

        public void SetValue(string code, string value)
        {
            lock (gate) values[code] = new KeyValuePair<string, long>(value, ++version);
        }

        public string GetValue(string code)
        {
            lock (gate) return values.TryGetValue(code, out KeyValuePair<string, long> v) ? v.Key : null;
        }

        public List<KeyValuePair<string, string>> Values()
        {
            lock (gate) return values.Select(v => new KeyValuePair<string, string>(v.Key, v.Value.Key)).ToList();
        }

        // An out-of-band event for every subscriber.
        public void Event(string code, string value)
        {
            lock (gate)
                foreach (Subscriber s in subscribers.Values) s.Messages.Add(new KeyValuePair<string, string>(code, value));
        }

        public int Subscribers { get { lock (gate) return subscribers.Count; } }

        // A new subscription with every code's current value; a code with no value is "^" (no data).
        public string Subscribe(string codes)
        {
            lock (gate)
            {
                int id = ++nextId;
                subscribers[id] = new Subscriber { Codes = codes.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) };
                return "<response><id>" + id + "</id>" + Points(subscribers[id], true) + "</response>";
            }
        }

        // The changes since this subscriber's last update, or null for an unknown subscription.
        public string Update(string id)
        {
            lock (gate)
            {
                if (!int.TryParse(id, out int n) || !subscribers.TryGetValue(n, out Subscriber s)) return null;
                StringBuilder b = new StringBuilder("<response>").Append(Points(s, false));
                foreach (KeyValuePair<string, string> m in s.Messages)
                    b.Append("<message code=\"").Append(SecurityElement.Escape(m.Key)).Append("\" value=\"").Append(SecurityElement.Escape(m.Value)).Append("\" />");
                s.Messages.Clear();
                return b.Append("</response>").ToString();
            }
        }

        public bool Unsubscribe(string id)
        {
            lock (gate) return int.TryParse(id, out int n) && subscribers.Remove(n);
        }

        string Points(Subscriber s, bool all)
        {
            StringBuilder b = new StringBuilder();
            foreach (string code in s.Codes)
            {
                bool known = values.TryGetValue(code, out KeyValuePair<string, long> v);
                long seen = s.Seen.TryGetValue(code, out long x) ? x : -1;
                if (!all && (!known || v.Value <= seen)) continue;
                s.Seen[code] = known ? v.Value : 0;
                b.Append("<point code=\"").Append(SecurityElement.Escape(code)).Append("\" value=\"")
                 .Append(SecurityElement.Escape(known ? v.Key : "^")).Append("\" />");
            }
            return b.ToString();
        }
    }
}
