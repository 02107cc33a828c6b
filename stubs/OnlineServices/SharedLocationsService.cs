// Stand-in for the shared-locations table service (an Azure Mobile Services table at
// https://shared-locations.example/tables/SharedLocations): POST inserts a record and answers it
// with its new id, PATCH /id updates the sent fields, GET evaluates the $filter (substringof, eq,
// gt, joined by and) and returns the $select fields. Records are kept in memory while it runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace OnlineServices
{
    public sealed class SharedLocationsService : IService
    {
        const string TablePath = "/tables/SharedLocations";
        static readonly Regex Condition = new Regex(
            @"^\s*(?:substringof\('(?<sub>[^']*)',\s*(?<subfield>\w+)\)|(?<field>\w+)\s+(?<op>eq|gt)\s+(?:datetime'(?<date>[^']*)'|'(?<text>[^']*)'))\s*$",
            RegexOptions.IgnoreCase);

        readonly List<Dictionary<string, object>> _records = new List<Dictionary<string, object>>();

        public bool Handles(Request request)
        {
            return request.Host == "shared-locations.example" && request.Path.StartsWith(TablePath, StringComparison.OrdinalIgnoreCase);
        }

        public Response Handle(Request request)
        {
            // Any value of X-ZUMO-APPLICATION is accepted here. The real table service compares it
            // with the application's key and answers 401 to a wrong one.
            if (!request.Headers.ContainsKey("X-ZUMO-APPLICATION"))
                return Error(401, "Unauthorized");
            string id = request.Path.Length > TablePath.Length ? Uri.UnescapeDataString(request.Path.Substring(TablePath.Length + 1)) : null;
            lock (_records)
            {
                if (request.Method == "POST" && id == null)
                    return Insert(request);
                if (request.Method == "PATCH" && id != null)
                    return Update(id, request);
                if (request.Method == "GET" && id == null)
                    return Query(request);
            }
            return Error(405, "Method not allowed");
        }

        Response Insert(Request request)
        {
            var record = new Dictionary<string, object>();
            Merge(record, request);
            // An id sent in the body is dropped by Merge and a new one is always made, while the
            // real service with string ids keeps an id that the client supplies on insert.
            record["id"] = Guid.NewGuid().ToString().ToUpperInvariant();
            record["__createdAt"] = record["__updatedAt"];
            _records.Add(record);
            return Response.Json(ToJson(record, null));
        }

        Response Update(string id, Request request)
        {
            var record = _records.FirstOrDefault(r => string.Equals((string)r["id"], id, StringComparison.OrdinalIgnoreCase));
            if (record == null)
                return Error(404, "Error: An item with id '" + id + "' does not exist.");
            Merge(record, request);
            return Response.Json(ToJson(record, null));
        }

        Response Query(Request request)
        {
            string filter = request.Query("$filter") ?? "";
            string select = request.Query("$select");
            var conditions = new List<Func<Dictionary<string, object>, bool>>();
            foreach (string part in Regex.Split(filter, @"\s+and\s+", RegexOptions.IgnoreCase).Where(p => p.Trim().Length > 0))
            {
                Match m = Condition.Match(part);
                if (!m.Success)
                    return Error(400, "The $filter '" + part.Trim() + "' is not supported.");
                conditions.Add(ConditionFor(m));
            }
            var found = _records.Where(r => conditions.All(c => c(r))).OrderBy(r => (DateTime)r["__updatedAt"]);
            return Response.Json("[" + string.Join(",", found.Select(r => ToJson(r, select))) + "]");
        }

        static Func<Dictionary<string, object>, bool> ConditionFor(Match m)
        {
            if (m.Groups["sub"].Success)
            {
                string sub = m.Groups["sub"].Value, field = m.Groups["subfield"].Value;
                return r => Field(r, field) is string s && s.Contains(sub);
            }
            string name = m.Groups["field"].Value;
            if (m.Groups["date"].Success)
            {
                DateTime date = DateTime.Parse(m.Groups["date"].Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                return r => Field(r, name) is DateTime d && (m.Groups["op"].Value.ToLower() == "gt" ? d > date : d == date);
            }
            string text = m.Groups["text"].Value;
            return r => Field(r, name) is string s && (m.Groups["op"].Value.ToLower() == "gt" ? string.CompareOrdinal(s, text) > 0 : s == text);
        }

        /// <summary>A column by name, in any case, as the table's columns are.</summary>
        static object Field(Dictionary<string, object> record, string name)
        {
            foreach (var pair in record)
                if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
                    return pair.Value;
            return null;
        }

        /// <summary>Writes the request's JSON fields into the record (columns named as first sent) and stamps it.</summary>
        static void Merge(Dictionary<string, object> record, Request request)
        {
            JsonObject body = JsonNode.Parse(request.BodyText) as JsonObject;
            if (body == null)
                throw new FormatException("The body is no JSON object.");
            foreach (var pair in body)
            {
                if (pair.Key.StartsWith("__") || pair.Key.Equals("id", StringComparison.OrdinalIgnoreCase))
                    continue;
                string key = record.Keys.FirstOrDefault(k => string.Equals(k, pair.Key, StringComparison.OrdinalIgnoreCase)) ?? pair.Key;
                // Numbers, booleans and nested values are kept as their JSON text, and ToJson
                // returns them as strings. A sent 5 therefore comes back as "5", whereas the real
                // table stores typed columns and answers 5.
                record[key] = pair.Value == null ? null : pair.Value.GetValueKind() == JsonValueKind.String ? pair.Value.GetValue<string>() : pair.Value.ToJsonString();
            }
            record["__updatedAt"] = DateTime.UtcNow;
        }

        static string ToJson(Dictionary<string, object> record, string select)
        {
            var fields = select == null ? null : select.Split(',').Select(f => f.Trim()).ToList();
            var json = new JsonObject();
            foreach (var pair in record)
            {
                if (fields != null && !fields.Any(f => string.Equals(f, pair.Key, StringComparison.OrdinalIgnoreCase)))
                    continue;
                if (pair.Value is DateTime d)
                    json[pair.Key] = d.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
                else
                    json[pair.Key] = (string)pair.Value;
            }
            return json.ToJsonString();
        }

        static Response Error(int status, string message)
        {
            var json = new JsonObject { ["code"] = status, ["error"] = message };
            return Response.Text(json.ToJsonString(), "application/json; charset=utf-8", status);
        }
    }
}
