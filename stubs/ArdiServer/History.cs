// The replacement ARDI server's historian: the site's recorded values (history.csv: context,code,time,value),
// answered for a set of points over a time range as lines "unixSeconds,index,value".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ArdiServer
{
    public class History
    {
        readonly Dictionary<string, List<KeyValuePair<DateTime, string>>> records = new Dictionary<string, List<KeyValuePair<DateTime, string>>>();

        public History(string csv)
        {
            if (!File.Exists(csv)) return;
            foreach (string line in File.ReadLines(csv).Skip(1))
            {
                string[] f = line.Split(',');
                if (f.Length < 4) continue;
                DateTime t = DateTime.Parse(f[2], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                string key = f[0] + "|" + f[1];
                if (!records.TryGetValue(key, out var list)) records[key] = list = new List<KeyValuePair<DateTime, string>>();
                list.Add(new KeyValuePair<DateTime, string>(t, string.Join(",", f.Skip(3))));
            }
            foreach (var list in records.Values) list.Sort((a, b) => a.Key.CompareTo(b.Key));
        }

        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // function: interp (samples every |grain| seconds, or one at start), continue (the records after start),
        // avg, min, max (one value for the range).
        public string Query(string points, DateTime start, DateTime end, string context, string function, int grain)
        {
            StringBuilder b = new StringBuilder();
            string[] codes = points.Split('_');
            for (int i = 0; i < codes.Length; i++)
            {
                if (!records.TryGetValue(context + "|" + codes[i], out var list) || list.Count == 0) continue;
                switch (function)
                {
                    case "continue":
                        foreach (var r in list.Where(r => r.Key > start && r.Key <= end)) Line(b, r.Key, i, r.Value);
                        break;
                    case "avg":
                    case "min":
                    case "max":
                        List<float> v = list.Where(r => r.Key >= start && r.Key <= end).Select(r => float.Parse(r.Value, CultureInfo.InvariantCulture)).ToList();
                        if (v.Count == 0) v.Add(float.Parse(At(list, start), CultureInfo.InvariantCulture));
                        float a = function == "avg" ? v.Average() : function == "min" ? v.Min() : v.Max();
                        Line(b, start, i, a.ToString(CultureInfo.InvariantCulture));
                        break;
                    default:
                        int step = Math.Max(1, Math.Abs(grain));
                        for (DateTime t = start; t <= end; t = t.AddSeconds(step))
                        {
                            Line(b, t, i, At(list, t));
                            if (end == start) break;
                        }
                        break;
                }
            }
            return b.ToString();
        }

        static void Line(StringBuilder b, DateTime t, int index, string value)
        {
            b.Append((long)(t - Epoch).TotalSeconds).Append(',').Append(index).Append(',').Append(value).Append('\n');
        }

        // The value at a time: numbers interpolated between records, anything else held from the last record.
        static string At(List<KeyValuePair<DateTime, string>> list, DateTime t)
        {
            int after = list.FindIndex(r => r.Key >= t);
            if (after == 0) return list[0].Value;
            if (after < 0) return list[list.Count - 1].Value;
            var lo = list[after - 1];
            var hi = list[after];
            if (!float.TryParse(lo.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float a) ||
                !float.TryParse(hi.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float c))
                return lo.Value;
            double f = (t - lo.Key).TotalSeconds / (hi.Key - lo.Key).TotalSeconds;
            return ((float)(a + (c - a) * f)).ToString(CultureInfo.InvariantCulture);
        }
    }
}
