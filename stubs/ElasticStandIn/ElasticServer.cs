// Plain in-memory stand-in for the Elasticsearch cluster, which can't be had here; it is not a search engine.
// It answers the requests that NEST 7.17.5 sends for the back end, computing every answer from the documents
// it holds: words are lower-cased and split on what is not a letter or digit, and a hit's score is the sum of
// the boosts of the fields that matched, times the clause's boost.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ElasticStandIn
{
    public class ElasticServer : IDisposable
    {
        public const string DefaultPrefix = "http://localhost:9200/";

        private class Index
        {
            public readonly HashSet<string> Aliases = new HashSet<string>();
            public readonly Dictionary<string, JObject> Documents = new Dictionary<string, JObject>();
        }

        private class Failure : Exception
        {
            public readonly int Status;
            public readonly string Type;

            public Failure(int status, string type, string reason) : base(reason)
            {
                Status = status;
                Type = type;
            }
        }

        private static readonly Regex Word = new Regex(@"[\p{L}\p{N}]+");
        private readonly HttpListener listener = new HttpListener();
        private readonly SortedDictionary<string, Index> indices = new SortedDictionary<string, Index>();
        private readonly HashSet<string> pipelines = new HashSet<string>();

        public string Prefix { get; }

        public ElasticServer(string prefix = DefaultPrefix)
        {
            Prefix = prefix;
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Listen);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            int status;
            JToken answer;
            try
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                var path = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(Uri.UnescapeDataString).ToArray();
                lock (indices)
                    (status, answer) = Route(request.HttpMethod, path, request.QueryString["pipeline"], body);
            }
            catch (Failure f)
            {
                status = f.Status;
                answer = Error(f.Type, f.Message);
            }
            catch (Exception e)
            {
                status = 400;
                answer = Error("parsing_exception", e.Message);
            }
            if (answer["error"] != null)
                answer["status"] = status;
            response.StatusCode = status;
            response.Headers["X-Elastic-Product"] = "Elasticsearch";
            response.ContentType = "application/json; charset=UTF-8";
            if (request.HttpMethod != "HEAD")
            {
                var bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
        }

        private static JObject Error(string type, string reason)
        {
            var cause = new JObject { ["type"] = type, ["reason"] = reason };
            return new JObject { ["error"] = new JObject { ["root_cause"] = new JArray(cause), ["type"] = type, ["reason"] = reason } };
        }

        private (int, JToken) Route(string method, string[] path, string pipeline, string body)
        {
            if (path.Length == 0)
                return (200, new JObject
                {
                    ["name"] = "stand-in",
                    ["cluster_name"] = "elastic-stand-in",
                    ["version"] = new JObject { ["number"] = "7.17.5", ["build_flavor"] = "default", ["lucene_version"] = "8.11.1" },
                    ["tagline"] = "You Know, for Search"
                });
            // The status is always green and the shard counts equal the number of indices here,
            // unlike Elasticsearch, which reports the cluster's actual state.
            if (path[0] == "_cluster" && path.Length == 2 && path[1] == "health")
                return (200, new JObject
                {
                    ["cluster_name"] = "elastic-stand-in",
                    ["status"] = "green",
                    ["timed_out"] = false,
                    ["number_of_nodes"] = 1,
                    ["number_of_data_nodes"] = 1,
                    ["active_primary_shards"] = indices.Count,
                    ["active_shards"] = indices.Count
                });
            // Only the pipeline's name is kept and its body is ignored. Elasticsearch stores and
            // later runs the processors defined in the body.
            if (path[0] == "_ingest" && path.Length == 3 && method == "PUT")
            {
                pipelines.Add(path[2]);
                return (200, new JObject { ["acknowledged"] = true });
            }
            if (path[path.Length - 1] == "_bulk")
                return (200, Bulk(body, pipeline));
            if (path[path.Length - 1] == "_search")
                return (200, Search(path.Length == 1 ? "_all" : path[0], body == "" ? new JObject() : JObject.Parse(body)));
            if (path.Length == 3 && path[1] == "_doc")
                return Document(method, path[0], path[2], pipeline, body);
            if (path.Length == 1)
                return IndexRequest(method, path[0], body);
            throw new Failure(400, "illegal_argument_exception", $"no handler for {method} /{string.Join("/", path)}");
        }

        private (int, JToken) IndexRequest(string method, string name, string body)
        {
            switch (method)
            {
                case "HEAD":
                    return (Resolve(name, false).Any() ? 200 : 404, new JObject());
                case "PUT":
                    if (indices.ContainsKey(name))
                        throw new Failure(400, "resource_already_exists_exception", $"index [{name}] already exists");
                    var index = new Index();
                    // Only aliases are read from the create body. Settings and mappings such as
                    // shards, BM25 similarity and the stop-word analyzer are ignored here, so stop
                    // words stay searchable, unlike Elasticsearch, which applies them.
                    if (body != "" && JObject.Parse(body)["aliases"] is JObject aliases)
                        foreach (var alias in aliases.Properties())
                            index.Aliases.Add(alias.Name);
                    indices[name] = index;
                    return (200, new JObject { ["acknowledged"] = true, ["shards_acknowledged"] = true, ["index"] = name });
                case "DELETE":
                    foreach (var concrete in Resolve(name, true).ToList())
                        indices.Remove(concrete);
                    return (200, new JObject { ["acknowledged"] = true });
            }
            throw new Failure(405, "method_not_allowed", method);
        }

        /// <summary>
        /// The concrete indices an expression names: _all, names, aliases, * patterns, comma separated. A name
        /// that is neither an index nor an alias fails when required.
        /// </summary>
        private IEnumerable<string> Resolve(string expression, bool required)
        {
            var found = new List<string>();
            foreach (var part in expression.Split(','))
            {
                if (part == "_all" || part == "*")
                {
                    found.AddRange(indices.Keys);
                    continue;
                }
                var pattern = new Regex("^" + Regex.Escape(part).Replace("\\*", ".*") + "$");
                var matches = indices.Where(i => pattern.IsMatch(i.Key) || i.Value.Aliases.Any(pattern.IsMatch)).Select(i => i.Key).ToList();
                if (matches.Count == 0 && required && !part.Contains('*'))
                    throw new Failure(404, "index_not_found_exception", $"no such index [{part}]");
                found.AddRange(matches);
            }
            return found.Distinct();
        }

        /// <summary>
        /// The index a write goes to: the index of that name, the one index an alias names, or a new index.
        /// </summary>
        private Index WriteTarget(string name)
        {
            if (indices.TryGetValue(name, out var index))
                return index;
            var aliased = indices.Values.Where(i => i.Aliases.Contains(name)).ToList();
            if (aliased.Count == 1)
                return aliased[0];
            return indices[name] = new Index();
        }

        private string ConcreteName(Index index) => indices.First(i => i.Value == index).Key;

        private (int, JToken) Document(string method, string indexName, string id, string pipeline, string body)
        {
            switch (method)
            {
                case "PUT":
                case "POST":
                    var (created, index) = Store(indexName, id, JObject.Parse(body), pipeline);
                    return (created ? 201 : 200, WriteResult(ConcreteName(index), id, created ? "created" : "updated"));
                case "HEAD":
                case "GET":
                    var holder = Resolve(indexName, false).Select(n => indices[n]).FirstOrDefault(i => i.Documents.ContainsKey(id));
                    if (holder == null)
                        return (404, new JObject { ["_index"] = indexName, ["_type"] = "_doc", ["_id"] = id, ["found"] = false });
                    return (200, new JObject { ["_index"] = ConcreteName(holder), ["_type"] = "_doc", ["_id"] = id, ["found"] = true, ["_source"] = holder.Documents[id].DeepClone() });
                case "DELETE":
                    var deleted = Delete(indexName, id);
                    return (deleted ? 200 : 404, WriteResult(indexName, id, deleted ? "deleted" : "not_found"));
            }
            throw new Failure(405, "method_not_allowed", method);
        }

        private static JObject WriteResult(string index, string id, string result)
        {
            // _version is always 1 and _seq_no always 0 here, whereas Elasticsearch increments
            // both on each write to a document.
            return new JObject
            {
                ["_index"] = index,
                ["_type"] = "_doc",
                ["_id"] = id,
                ["_version"] = 1,
                ["result"] = result,
                ["_shards"] = new JObject { ["total"] = 1, ["successful"] = 1, ["failed"] = 0 },
                ["_seq_no"] = 0,
                ["_primary_term"] = 1
            };
        }

        private (bool, Index) Store(string indexName, string id, JObject document, string pipeline)
        {
            // Every registered pipeline gets the same fixed treatment below, whatever processors
            // it was defined with. Elasticsearch runs the processors themselves.
            if (pipeline != null)
            {
                if (!pipelines.Contains(pipeline))
                    throw new Failure(400, "illegal_argument_exception", $"pipeline with id [{pipeline}] does not exist");
                // the attachments pipeline: the base64 content becomes the attachment's text, and content is dropped
                var content = (string)document["content"];
                document.Remove("content");
                if (!string.IsNullOrEmpty(content))
                {
                    // The content is decoded as UTF-8 text and always labelled text/plain, whereas
                    // Elasticsearch's attachment processor detects the content type and extracts
                    // the text.
                    var text = Encoding.UTF8.GetString(Convert.FromBase64String(content));
                    document["attachment"] = new JObject { ["content"] = text, ["content_type"] = "text/plain", ["content_length"] = text.Length };
                }
            }
            var index = WriteTarget(indexName);
            var created = !index.Documents.ContainsKey(id);
            index.Documents[id] = document;
            return (created, index);
        }

        private bool Delete(string indexName, string id)
        {
            if (!indices.TryGetValue(indexName, out var index))
                index = indices.Values.FirstOrDefault(i => i.Aliases.Contains(indexName) && i.Documents.ContainsKey(id));
            return index != null && index.Documents.Remove(id);
        }

        private JObject Bulk(string body, string pipeline)
        {
            var lines = body.Split('\n').Where(l => l.Trim() != "").Select(JObject.Parse).ToList();
            var items = new JArray();
            var errors = false;
            for (int i = 0; i < lines.Count; i++)
            {
                var action = lines[i].Properties().First();
                var meta = (JObject)action.Value;
                var indexName = (string)meta["_index"];
                var id = (string)meta["_id"];
                JObject item;
                int status;
                try
                {
                    if (action.Name == "delete")
                    {
                        var deleted = Delete(indexName, id);
                        status = deleted ? 200 : 404;
                        item = WriteResult(indexName, id, deleted ? "deleted" : "not_found");
                    }
                    else
                    {
                        var (created, index) = Store(indexName, id, lines[++i], (string)meta["pipeline"] ?? pipeline);
                        status = created ? 201 : 200;
                        item = WriteResult(ConcreteName(index), id, created ? "created" : "updated");
                    }
                }
                catch (Failure f)
                {
                    errors = true;
                    status = f.Status;
                    item = new JObject { ["_index"] = indexName, ["_type"] = "_doc", ["_id"] = id, ["error"] = Error(f.Type, f.Message)["error"] };
                }
                item["status"] = status;
                items.Add(new JObject { [action.Name] = item });
            }
            return new JObject { ["took"] = 1, ["errors"] = errors, ["items"] = items };
        }

        private JObject Search(string expression, JObject body)
        {
            var from = (int?)body["from"] ?? 0;
            var size = (int?)body["size"] ?? 10;
            if (from < 0)
                throw new Failure(400, "illegal_argument_exception", "[from] parameter cannot be negative");
            var names = Resolve(expression, true).ToList();
            var terms = new HashSet<string>();
            var query = body["query"] as JObject ?? new JObject { ["match_all"] = new JObject() };

            var hits = new List<(string index, string id, JObject source, double score)>();
            foreach (var name in names)
                foreach (var document in indices[name].Documents)
                {
                    var score = Score(query, document.Value, terms);
                    if (score.HasValue)
                        hits.Add((name, document.Key, document.Value, score.Value));
                }

            var sorted = Sort(hits, body["sort"]);
            var page = new JArray();
            foreach (var hit in sorted.Skip(from).Take(size))
            {
                var source = (JObject)hit.source.DeepClone();
                var json = new JObject { ["_index"] = hit.index, ["_type"] = "_doc", ["_id"] = hit.id, ["_score"] = hit.score };
                // Highlighting here ignores the fields named in the request and marks every string
                // value in the source, returning whole values rather than fragments. Elasticsearch
                // highlights only the requested fields.
                if (body["highlight"] is JObject highlight && terms.Count > 0)
                {
                    var fragments = Highlight(source, terms, (string)highlight["pre_tags"]?.First ?? "<em>", (string)highlight["post_tags"]?.First ?? "</em>");
                    if (fragments.Count > 0)
                        json["highlight"] = fragments;
                }
                json["_source"] = source;
                page.Add(json);
            }

            // The total is always exact with relation eq, whereas Elasticsearch by default counts
            // only up to 10,000 and then reports gte.
            var answer = new JObject
            {
                ["took"] = 1,
                ["timed_out"] = false,
                ["_shards"] = new JObject { ["total"] = names.Count, ["successful"] = names.Count, ["skipped"] = 0, ["failed"] = 0 },
                ["hits"] = new JObject
                {
                    ["total"] = new JObject { ["value"] = hits.Count, ["relation"] = "eq" },
                    ["max_score"] = hits.Count > 0 ? hits.Max(h => h.score) : (double?)null,
                    ["hits"] = page
                }
            };
            if (body["suggest"] is JObject suggest)
                answer["suggest"] = Suggest(suggest, names);
            return answer;
        }

        private static List<(string index, string id, JObject source, double score)> Sort(List<(string index, string id, JObject source, double score)> hits, JToken sort)
        {
            var keys = new List<(string field, bool descending)>();
            foreach (var entry in sort?.Type == JTokenType.Array ? sort.Children() : sort != null ? new[] { sort } : Enumerable.Empty<JToken>())
            {
                if (entry.Type == JTokenType.String)
                    keys.Add(((string)entry, (string)entry == "_score"));
                else
                    foreach (var p in ((JObject)entry).Properties())
                        keys.Add((p.Name, (string)(p.Value.Type == JTokenType.Object ? p.Value["order"] : p.Value) != "asc"));
            }
            if (keys.Count == 0)
                keys.Add(("_score", true));

            IOrderedEnumerable<(string index, string id, JObject source, double score)> ordered = null;
            foreach (var (field, descending) in keys)
            {
                Func<(string index, string id, JObject source, double score), IComparable> key =
                    h => field == "_score" ? h.score : (IComparable)SortValue(h.source, field);
                var comparer = Comparer<IComparable>.Create((a, b) => a == null ? (b == null ? 0 : 1) : b == null ? -1 : (descending ? b.CompareTo(a) : a.CompareTo(b)));
                ordered = ordered == null ? hits.OrderBy(key, comparer) : ordered.ThenBy(key, comparer);
            }
            return ordered.ToList();
        }

        private static IComparable SortValue(JObject source, string field)
        {
            var value = source.SelectToken(field);
            if (value == null || value.Type == JTokenType.Null)
                return null;
            if (value.Type == JTokenType.Date)
                return ((DateTime)value).ToUniversalTime();
            if (value.Type == JTokenType.Integer || value.Type == JTokenType.Float)
                return (double)value;
            return (string)value;
        }

        /// <summary>
        /// The text of every value under a field path (dotted, through objects and arrays).
        /// </summary>
        private static IEnumerable<string> Values(JObject source, string field)
        {
            IEnumerable<JToken> tokens = new JToken[] { source };
            foreach (var part in field.Split('.'))
                tokens = tokens.SelectMany(t => t is JArray a ? a.Children() : (IEnumerable<JToken>)new[] { t })
                    .OfType<JObject>().Select(o => o.GetValue(part, StringComparison.OrdinalIgnoreCase)).Where(t => t != null);
            return tokens.SelectMany(t => t is JArray a ? a.Children() : (IEnumerable<JToken>)new[] { t })
                .Where(t => t.Type != JTokenType.Null && !(t is JContainer))
                .Select(t => t.Type == JTokenType.Date ? ((DateTime)t).ToString("o") : Convert.ToString(((JValue)t).Value, CultureInfo.InvariantCulture));
        }

        private static List<string> Words(string text) => Word.Matches(text ?? "").Select(m => m.Value.ToLowerInvariant()).ToList();

        private static double Boost(JObject clause) => (double?)clause["boost"] ?? 1.0;

        private static IEnumerable<JObject> Clauses(JToken token) =>
            token == null ? Enumerable.Empty<JObject>() : token is JArray array ? array.Children<JObject>() : new[] { (JObject)token };

        /// <summary>
        /// The score of a document for a query, or null when it doesn't match. Words of text queries are
        /// gathered into terms for highlighting.
        /// </summary>
        private double? Score(JObject query, JObject document, HashSet<string> terms)
        {
            var kind = query.Properties().First();
            var clause = kind.Value as JObject;
            switch (kind.Name)
            {
                case "match_all":
                    return Boost(clause);
                case "bool":
                    double total = 0;
                    foreach (var must in Clauses(clause["must"]))
                    {
                        var score = Score(must, document, terms);
                        if (!score.HasValue)
                            return null;
                        total += score.Value;
                    }
                    foreach (var filter in Clauses(clause["filter"]))
                        if (!Score(filter, document, terms).HasValue)
                            return null;
                    foreach (var not in Clauses(clause["must_not"]))
                        if (Score(not, document, new HashSet<string>()).HasValue)
                            return null;
                    var shoulds = Clauses(clause["should"]).Select(s => Score(s, document, terms)).ToList();
                    var required = (int?)clause["minimum_should_match"] ?? (clause["must"] == null && clause["filter"] == null && shoulds.Count > 0 ? 1 : 0);
                    if (shoulds.Count(s => s.HasValue) < required)
                        return null;
                    return (total + shoulds.Where(s => s.HasValue).Sum(s => s.Value)) * Boost(clause);
                case "function_score":
                    // A function's filter and the score_mode are ignored here, so every function
                    // applies to every document and their factors are always multiplied. A
                    // boost_mode other than replace or sum also multiplies, whereas Elasticsearch
                    // has avg, max and min.
                    var inner = clause["query"] is JObject q ? Score(q, document, terms) : 1.0;
                    if (!inner.HasValue)
                        return null;
                    var factor = Clauses(clause["functions"]).Aggregate(1.0, (f, function) => f * Decay(function, document));
                    var mode = (string)clause["boost_mode"] ?? "multiply";
                    return (mode == "replace" ? factor : mode == "sum" ? inner.Value + factor : inner.Value * factor) * Boost(clause);
                // The words of a match clause are not added to terms, so they are never
                // highlighted here, unlike in Elasticsearch.
                case "match":
                    var field = clause.Properties().First();
                    var match = field.Value as JObject ?? new JObject { ["query"] = field.Value };
                    var words = Words((string)match["query"]);
                    var present = new HashSet<string>(Values(document, field.Name).SelectMany(Words));
                    var and = (string)match["operator"] == "and";
                    if (words.Count == 0 || (and ? !words.All(present.Contains) : !words.Any(present.Contains)))
                        return null;
                    return Boost(match);
                case "multi_match":
                    return MultiMatch(clause, document, terms);
                case "range":
                    var range = clause.Properties().First();
                    var bounds = (JObject)range.Value;
                    // Range only understands dates here. A numeric value fails to parse and the
                    // request answers 400 parsing_exception, whereas Elasticsearch also supports
                    // numeric ranges.
                    var value = Values(document, range.Name).Select(v => DateTime.Parse(v, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal)).ToList();
                    bool within(DateTime v) =>
                        (bounds["gte"] == null || v >= Date(bounds["gte"])) && (bounds["gt"] == null || v > Date(bounds["gt"])) &&
                        (bounds["lte"] == null || v <= Date(bounds["lte"])) && (bounds["lt"] == null || v < Date(bounds["lt"]));
                    return value.Any(within) ? Boost(bounds) : (double?)null;
            }
            throw new Failure(400, "parsing_exception", $"unknown query [{kind.Name}]");
        }

        private static double? MultiMatch(JObject clause, JObject document, HashSet<string> terms)
        {
            var text = (string)clause["query"];
            var words = Words(text);
            foreach (var w in words)
                terms.Add(w);
            var and = (string)clause["operator"] == "and";
            var type = (string)clause["type"] ?? "best_fields";
            var fields = clause["fields"]?.Select(f => (string)f).Select(f =>
            {
                var parts = f.Split('^');
                return (name: parts[0], boost: parts.Length > 1 ? double.Parse(parts[1], CultureInfo.InvariantCulture) : 1.0);
            }).ToList();
            if (words.Count == 0 || fields == null)
                return null;

            var tokens = fields.ToDictionary(f => f.name, f => Values(document, f.name).Select(Words).ToList());
            var matched = new List<double>();
            if (type == "phrase")
            {
                foreach (var f in fields)
                    if (tokens[f.name].Any(t => Enumerable.Range(0, Math.Max(0, t.Count - words.Count + 1)).Any(i => t.Skip(i).Take(words.Count).SequenceEqual(words))))
                        matched.Add(f.boost);
            }
            else if (type == "cross_fields")
            {
                var all = new HashSet<string>(tokens.Values.SelectMany(v => v.SelectMany(t => t)));
                if (and ? !words.All(all.Contains) : !words.Any(all.Contains))
                    return null;
                foreach (var f in fields)
                    if (tokens[f.name].SelectMany(t => t).Any(words.Contains))
                        matched.Add(f.boost);
            }
            else
            {
                foreach (var f in fields)
                {
                    var present = new HashSet<string>(tokens[f.name].SelectMany(t => t));
                    if (and ? words.All(present.Contains) : words.Any(present.Contains))
                        matched.Add(f.boost);
                }
            }
            return matched.Count == 0 ? (double?)null : matched.Sum() * Boost(clause);
        }

        /// <summary>
        /// The exponential decay of a date field: 1 within offset of origin, decay at offset plus scale.
        /// </summary>
        private static double Decay(JObject function, JObject document)
        {
            // Only exp is decayed here. A gauss or linear function contributes just its weight,
            // whereas Elasticsearch decays those too.
            var exp = function["exp"] as JObject;
            if (exp == null)
                return (double?)function["weight"] ?? 1.0;
            var field = exp.Properties().First(p => p.Value is JObject);
            var settings = (JObject)field.Value;
            var value = Values(document, field.Name).FirstOrDefault();
            if (value == null)
                return 1.0;
            var distance = Math.Abs((DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal) - Date(settings["origin"] ?? "now")).TotalMilliseconds);
            var scale = Duration((string)settings["scale"]);
            var offset = settings["offset"] == null ? 0 : Duration((string)settings["offset"]);
            var decay = (double?)settings["decay"] ?? 0.5;
            return Math.Exp(Math.Log(decay) / scale * Math.Max(0, distance - offset)) * ((double?)function["weight"] ?? 1.0);
        }

        private static double Duration(string time)
        {
            var m = Regex.Match(time, @"^(\d+(?:\.\d+)?)(ms|s|m|h|d|w)$");
            var units = new Dictionary<string, double> { ["ms"] = 1, ["s"] = 1000, ["m"] = 60000, ["h"] = 3600000, ["d"] = 86400000, ["w"] = 604800000 };
            return double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) * units[m.Groups[2].Value];
        }

        private static DateTime Date(JToken token)
        {
            if (token.Type == JTokenType.Date)
                return ((DateTime)token).ToUniversalTime();
            var text = (string)token;
            return text == "now" ? DateTime.UtcNow : DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        /// <summary>
        /// Every text field of the source holding a searched word, with those words wrapped in the tags.
        /// </summary>
        private static JObject Highlight(JObject source, HashSet<string> terms, string pre, string post)
        {
            var fragments = new JObject();
            foreach (var value in source.Descendants().OfType<JValue>().Where(v => v.Type == JTokenType.String))
            {
                var text = (string)value;
                if (!Words(text).Any(terms.Contains))
                    continue;
                var field = Regex.Replace(value.Path, @"\[\d+\]", "");
                var marked = Word.Replace(text, m => terms.Contains(m.Value.ToLowerInvariant()) ? pre + m.Value + post : m.Value);
                if (fragments[field] is JArray list)
                    list.Add(marked);
                else
                    fragments[field] = new JArray(marked);
            }
            return fragments;
        }

        /// <summary>
        /// Completion suggestions: the inputs of each document's suggest field that start with the prefix.
        /// </summary>
        private JObject Suggest(JObject suggest, List<string> names)
        {
            var answer = new JObject();
            foreach (var entry in suggest.Properties().Where(p => p.Value is JObject))
            {
                var request = (JObject)entry.Value;
                var completion = (JObject)request["completion"];
                var prefix = (string)request["prefix"] ?? (string)request["text"] ?? "";
                var field = (string)completion["field"];
                var size = (int?)completion["size"] ?? 5;
                var options = new List<JObject>();
                // Each matching input becomes its own option, so one document can appear more than
                // once. Elasticsearch's completion suggester returns at most one option per
                // document.
                foreach (var name in names)
                    foreach (var document in indices[name].Documents)
                        foreach (var input in Values(document.Value, field + ".input"))
                            if (input.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                                options.Add(new JObject
                                {
                                    ["text"] = input,
                                    ["_index"] = name,
                                    ["_type"] = "_doc",
                                    ["_id"] = document.Key,
                                    ["_score"] = (double?)document.Value.SelectToken(field + ".weight") ?? 1.0,
                                    ["_source"] = document.Value.DeepClone()
                                });
                var chosen = options.OrderByDescending(o => (double)o["_score"]).ThenBy(o => (string)o["text"], StringComparer.Ordinal).AsEnumerable();
                if ((bool?)completion["skip_duplicates"] == true)
                    chosen = chosen.GroupBy(o => (string)o["text"]).Select(g => g.First());
                answer["completion#" + entry.Name] = new JArray(new JObject
                {
                    ["text"] = prefix,
                    ["offset"] = 0,
                    ["length"] = prefix.Length,
                    ["options"] = new JArray(chosen.Take(size))
                });
            }
            return answer;
        }
    }
}
