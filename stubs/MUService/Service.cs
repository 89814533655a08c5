// Stand-in for the MU web service, which can't be had here. It answers the requests LinqToMU makes,
// computed from a JSON data file (see README.md):
//   dotnet run --project stubs/MUService -- <data.json> [prefix, default http://127.0.0.1:5080/]
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace MUService
{
    public static class Service
    {
        private const DateTimeStyles Utc = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;

        public static void Main(string[] args)
        {
            var prefix = args.Length > 1 ? args[1] : "http://127.0.0.1:5080/";
            Start(args[0], prefix);
            Console.WriteLine("MU stand-in listening on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Serves the data file on the prefix until the returned listener is stopped.
        /// </summary>
        public static HttpListener Start(string dataFile, string prefix)
        {
            var data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            var root = new Uri(prefix).AbsolutePath;
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    Respond(context, data, root);
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Respond(HttpListenerContext context, JsonObject data, string root)
        {
            var watch = Stopwatch.StartNew();
            var status = 200;
            string body;
            try
            {
                var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.Substring(root.Length));
                if (path.StartsWith("search/")) path = path.Substring("search/".Length);
                var query = context.Request.Url.Query;
                var parts = (query.Length > 1 ? query.Substring(1).Split('&') : new string[0])
                    .Select(Uri.UnescapeDataString)
                    .Select(p => p.IndexOf('=') > 0 ? new KeyValuePair<string, string>(p.Substring(0, p.IndexOf('=')), p.Substring(p.IndexOf('=') + 1))
                                                    : throw new FormatException("Cannot read query part <" + p + ">"))
                    .ToList();
                int total;
                var items = Answer(data, path, parts, out total);
                if (items == null)
                {
                    status = 404;
                    body = "Unknown path <" + path + ">";
                }
                else
                {
                    var answer = new JsonObject
                    {
                        ["ResultGenerated"] = DateTime.UtcNow.ToString("o"),
                        ["ResultProcessingTime"] = (int)watch.ElapsedMilliseconds,
                        ["Data"] = new JsonArray(items.Select(i => i.DeepClone()).ToArray()),
                        ["ResultSize"] = items.Count
                    };
                    if (context.Request.Headers["X-MU-SkipTotalSize"] != "True") answer["TotalSize"] = total;
                    body = answer.ToJsonString();
                }
            }
            catch (Exception ex)
            {
                status = 400;
                body = ex.Message;
            }
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = status == 200 ? "application/json" : "text/plain";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The documents answering a path, or null for an unknown path; total counts the matches
        /// before limit and offset.
        /// </summary>
        private static List<JsonNode> Answer(JsonObject data, string path, List<KeyValuePair<string, string>> query, out int total)
        {
            var args = query.GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.First().Value);
            var cards = Docs(data, "programcard");
            var views = Docs(data, "programviews").Select(v => new { Slug = Text(v["Slug"]), Time = Time(v["Time"]) }).ToList();
            Func<string, JsonNode> card = slug => cards.FirstOrDefault(c => Text(c["Slug"]) == slug);
            Func<string, int, JsonNode> viewed = (slug, count) => new JsonObject { ["TotalViews"] = count, ["ProgramCard"] = card(slug)?.DeepClone() };
            Func<JsonNode, bool> hasPublicAsset = c => Reach(c, "Assets").OfType<JsonObject>().Any(a => Time(a["StartPublish"]) <= DateTime.UtcNow && DateTime.UtcNow < Time(a["EndPublish"]));
            List<JsonNode> result;

            switch (path)
            {
                case "programcard":
                    return Filter(cards, query, out total);
                case "bundle":
                    return Filter(Docs(data, "bundle"), query, out total);
                case "view/bundles-with-last-broadcast":
                    return Filter(WithCard(data, c => true, "PrimaryBroadcastStartTime"), query, out total);
                case "view/bundles-with-last-primary-broadcast-with-public-asset":
                    return Filter(WithCard(data, hasPublicAsset, "PrimaryBroadcastStartTime"), query, out total);
                case "view/bundles-with-public-asset":
                    return Filter(WithCard(data, hasPublicAsset, "PrimaryAssetStartPublish"), query, out total);
                case "view/programviews":
                    var since = DateTime.UtcNow.AddDays(-int.Parse(args["days"]));
                    result = views.Where(v => v.Time >= since).GroupBy(v => v.Slug).OrderByDescending(g => g.Count())
                        .Select(g => card(g.Key))
                        .Where(c => c != null
                                    && (!args.ContainsKey("channel") || Text(c["PrimaryChannel"]) == args["channel"])
                                    && (!args.ContainsKey("channeltype") || Text(c["ChannelType"]) == args["channeltype"]))
                        .Take(int.Parse(args["count"])).ToList();
                    break;
                case "programviews/mostviewed":
                    var from = DateTime.ParseExact(args["from"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, Utc);
                    var to = from + TimeSpan.Parse(args["span"], CultureInfo.InvariantCulture);
                    result = views.Where(v => v.Time >= from && v.Time <= to).GroupBy(v => v.Slug).OrderByDescending(g => g.Count())
                        .Take(int.Parse(args["count"]))
                        .Select(g => viewed(g.Key, g.Count())).ToList();
                    break;
                case "programviews/recentviews":
                    result = views.GroupBy(v => v.Slug).OrderByDescending(g => g.Max(v => v.Time))
                        .Take(int.Parse(args["count"]))
                        .Select(g => viewed(g.Key, g.Count())).ToList();
                    break;
                default:
                    if (path.StartsWith("configuration/"))
                    {
                        var entry = data["configuration"]?[path.Substring("configuration/".Length)];
                        result = entry == null ? new List<JsonNode>() : new List<JsonNode> { entry };
                    }
                    else if (path.StartsWith("schedule/") && path.Contains('@'))
                    {
                        result = Schedule(data, path, args.ContainsKey("merge") && args["merge"] == "true");
                    }
                    else
                    {
                        total = 0;
                        return null;
                    }
                    break;
            }
            total = result.Count;
            return result;
        }

        /// <summary>
        /// schedule/yyyy-MM-dd@SOURCE: the schedule of that channel on that day, merged on request.
        /// </summary>
        private static List<JsonNode> Schedule(JsonObject data, string path, bool merge)
        {
            var at = path.IndexOf('@');
            var day = DateTime.ParseExact(path.Substring("schedule/".Length, at - "schedule/".Length), "yyyy-MM-dd", CultureInfo.InvariantCulture, Utc);
            var source = path.Substring(at + 1);
            var schedules = Docs(data, "schedule")
                .Where(s => Text(s["Channel"]) == source && Time(s["BroadcastDate"]).Date == day)
                .Take(1).Select(s => s.DeepClone()).ToList();
            if (!merge) return schedules;
            foreach (var schedule in schedules)
            {
                // Broadcasts that share a TransmissionOid become the first of them, ending as the last one does.
                var merged = new List<JsonNode>();
                var firsts = new Dictionary<string, JsonNode>();
                foreach (var broadcast in Reach(schedule, "Broadcasts").OfType<JsonObject>())
                {
                    var oid = broadcast["TransmissionOid"]?.ToJsonString();
                    JsonNode first;
                    if (oid != null && firsts.TryGetValue(oid, out first))
                    {
                        first["EndTime"] = broadcast["EndTime"]?.DeepClone();
                        first["AnnouncedEndTime"] = broadcast["AnnouncedEndTime"]?.DeepClone();
                        continue;
                    }
                    if (oid != null) firsts[oid] = broadcast;
                    merged.Add(broadcast);
                }
                schedule["Broadcasts"] = new JsonArray(merged.Select(b => b.DeepClone()).ToArray());
            }
            return schedules;
        }

        /// <summary>
        /// Each bundle with the latest (by the given date) of its fitting cards as its ProgramCard;
        /// bundles without one are left out.
        /// </summary>
        private static List<JsonNode> WithCard(JsonObject data, Func<JsonNode, bool> fits, string latest)
        {
            var cards = Docs(data, "programcard");
            return Docs(data, "bundle").Select(bundle =>
            {
                var card = cards.Where(c => fits(c) && Reach(c, "Relations.Slug").Any(s => Text(s) == Text(bundle["Slug"])))
                    .OrderByDescending(c => Time(c[latest])).FirstOrDefault();
                if (card == null) return null;
                var combined = bundle.DeepClone().AsObject();
                combined["ProgramCard"] = card.DeepClone();
                return (JsonNode)combined;
            }).Where(b => b != null).ToList();
        }

        /// <summary>
        /// Applies the library's query parts: conditions, $orderby, limit and offset.
        /// </summary>
        private static List<JsonNode> Filter(List<JsonNode> docs, List<KeyValuePair<string, string>> query, out int total)
        {
            int limit = int.MaxValue, offset = 0;
            var orders = new List<KeyValuePair<string, bool>>();
            foreach (var part in query)
            {
                if (part.Key == "limit") limit = int.Parse(part.Value);
                else if (part.Key == "offset") offset = int.Parse(part.Value);
                else
                {
                    var op = "$eq";
                    var argsText = part.Value;
                    if (part.Value.StartsWith("$"))
                    {
                        var open = part.Value.IndexOf('(');
                        if (open < 0 || !part.Value.EndsWith(")")) throw new FormatException("Cannot read <" + part.Key + "=" + part.Value + ">");
                        op = part.Value.Substring(0, open);
                        argsText = part.Value.Substring(open + 1, part.Value.Length - open - 2);
                    }
                    var args = argsText.Length == 0 ? new List<object>() : SplitArguments(argsText).Select(Value).ToList();
                    if (op == "$orderby") orders.Add(new KeyValuePair<string, bool>(part.Key, (string)args[0] == "desc"));
                    else
                    {
                        var matches = Condition(op, args);
                        docs = docs.Where(d => matches(Reach(d, part.Key))).ToList();
                    }
                }
            }
            IEnumerable<JsonNode> sorted = docs;
            if (orders.Any())
            {
                var comparer = Comparer<JsonNode>.Create(Order);
                IOrderedEnumerable<JsonNode> ordered = null;
                foreach (var order in orders)
                {
                    Func<JsonNode, JsonNode> key = d => Reach(d, order.Key).FirstOrDefault();
                    ordered = ordered == null
                        ? (order.Value ? docs.OrderByDescending(key, comparer) : docs.OrderBy(key, comparer))
                        : (order.Value ? ordered.ThenByDescending(key, comparer) : ordered.ThenBy(key, comparer));
                }
                sorted = ordered;
            }
            total = docs.Count;
            return sorted.Skip(offset).Take(limit).ToList();
        }

        private static Func<List<JsonNode>, bool> Condition(string op, List<object> args)
        {
            Func<List<JsonNode>, Func<int, bool>, object, bool> any = (reached, test, arg) =>
                reached.Any(r => Compare(r, arg) is int c && test(c));
            switch (op)
            {
                case "$eq": return r => any(r, c => c == 0, args[0]);
                case "$ne": return r => !any(r, c => c == 0, args[0]);
                case "$lt": return r => any(r, c => c < 0, args[0]);
                case "$lte": return r => any(r, c => c <= 0, args[0]);
                case "$gt": return r => any(r, c => c > 0, args[0]);
                case "$gte": return r => any(r, c => c >= 0, args[0]);
                case "$in": return r => args.Any(a => any(r, c => c == 0, a));
                case "$nin": return r => !args.Any(a => any(r, c => c == 0, a));
                case "$between": return r => r.Any(n => Compare(n, args[0]) >= 0 && Compare(n, args[1]) <= 0);
                case "$like": return r => r.Any(n => Text(n) is string s && s.IndexOf((string)args[0], StringComparison.OrdinalIgnoreCase) >= 0);
                case "$exists": return r => r.Any(n => n != null) == (bool)args[0];
                default: throw new FormatException("Unknown operator <" + op + ">");
            }
        }

        /// <summary>
        /// The arguments of an operator, split at the commas outside quotes and parentheses.
        /// </summary>
        private static IEnumerable<string> SplitArguments(string text)
        {
            var start = 0;
            var depth = 0;
            var quoted = false;
            for (var i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || (text[i] == ',' && depth == 0 && !quoted))
                {
                    yield return text.Substring(start, i - start);
                    start = i + 1;
                }
                else if (text[i] == '\'') quoted = !quoted;
                else if (!quoted && text[i] == '(') depth++;
                else if (!quoted && text[i] == ')') depth--;
            }
        }

        private static object Value(string text)
        {
            long number;
            if (text.Length >= 2 && text.StartsWith("'") && text.EndsWith("'")) return text.Substring(1, text.Length - 2);
            if (text.StartsWith("date(") && text.EndsWith(")"))
                return DateTime.ParseExact(text.Substring(5, text.Length - 6), new[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss" }, CultureInfo.InvariantCulture, Utc);
            if (text == "true" || text == "false") return text == "true";
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number)) return number;
            throw new FormatException("Cannot read value <" + text + ">");
        }

        /// <summary>
        /// Compares a document's value with a query value, or null where the two don't compare.
        /// </summary>
        private static int? Compare(JsonNode node, object value)
        {
            var json = node as JsonValue;
            string text;
            bool flag;
            double number;
            if (json == null) return null;
            if (value is string) return json.TryGetValue(out text) ? string.CompareOrdinal(text, (string)value) : (int?)null;
            if (value is bool) return json.TryGetValue(out flag) ? flag.CompareTo((bool)value) : (int?)null;
            if (value is long) return json.TryGetValue(out number) ? number.CompareTo((long)value) : (int?)null;
            if (value is DateTime) return json.TryGetValue(out text) ? Time(node).CompareTo((DateTime)value) : (int?)null;
            return null;
        }

        private static int Order(JsonNode a, JsonNode b)
        {
            double x, y;
            if (a == null || b == null) return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            if (a is JsonValue && b is JsonValue && a.AsValue().TryGetValue(out x) && b.AsValue().TryGetValue(out y)) return x.CompareTo(y);
            return string.CompareOrdinal(a.ToJsonString(), b.ToJsonString());
        }

        /// <summary>
        /// The values a dotted path reaches in a document, walking into arrays; null where absent.
        /// </summary>
        private static List<JsonNode> Reach(JsonNode doc, string path)
        {
            Func<JsonNode, IEnumerable<JsonNode>> flatten = n => n is JsonArray ? n.AsArray() : new[] { n };
            IEnumerable<JsonNode> nodes = new[] { doc };
            foreach (var name in path.Split('.'))
            {
                nodes = nodes.SelectMany(flatten).OfType<JsonObject>().Select(o => o[name]);
            }
            return nodes.SelectMany(flatten).ToList();
        }

        private static List<JsonNode> Docs(JsonObject data, string name)
        {
            return (data[name] as JsonArray ?? new JsonArray()).ToList();
        }

        private static string Text(JsonNode node)
        {
            string text;
            return node is JsonValue && node.AsValue().TryGetValue(out text) ? text : null;
        }

        private static DateTime Time(JsonNode node)
        {
            var text = Text(node);
            return text == null ? DateTime.MinValue : DateTime.Parse(text, CultureInfo.InvariantCulture, Utc);
        }
    }
}
