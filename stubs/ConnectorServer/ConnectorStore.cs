// Stand-in for the company's connector server: its data. Tables by the sync table names the app
// requests, each a list of rows whose property names are those of the app's *Model classes. The
// rows live in memory; every change is written to data.json in the working folder (never to the
// committed seed file).
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using KPMCryptography;

namespace ConnectorServer
{
    public sealed class ConnectorStore
    {
        /// <summary>Tables whose rows the app identifies by two ids ("a,b") or, for MajorSetting, by SettingId.</summary>
        public static readonly Dictionary<string, string[]> CompositeKeys = new()
        {
            ["ArticleGroupAssigns"] = ["GroupId", "ArticleId"],
            ["StaffWageAccounts"] = ["StaffId", "AccountId"],
            ["DocuAddressAssign"] = ["DocuId", "AddressId"],
            ["DocumentOrderMemberAssign"] = ["OrderId", "AddressId"],
            ["DocuAttributeAssign"] = ["DocuId", "DocuAttributeId"],
            ["DocuTypeTextBlockGroupAssign"] = ["DocuTypeId", "TextBlockGroupId"],
            ["DocuTypeChecklistAssign"] = ["DocuTypeId", "ChecklistId"],
            ["DocuTypeDocumentHeaderGroupAssign"] = ["DocuTypeId", "DocumentHeaderGroupId"],
            ["MajorSetting"] = ["SettingId"],
        };

        const string SentKey = "_sentToDevices"; // the companion rows each device database already has (see SyncHandler)
        readonly object _lock = new();
        readonly Dictionary<string, List<JsonObject>> _tables;
        readonly Dictionary<string, DateTime> _tokens = new();
        readonly Dictionary<string, HashSet<string>> _sent = new();

        public string DataDir { get; }
        /// <summary>When true, /Token refuses every request (as with wrong credentials).</summary>
        public bool RefuseToken { get; set; }

        ConnectorStore(string dataDir, Dictionary<string, List<JsonObject>> tables) { DataDir = dataDir; _tables = tables; }

        /// <summary>Opens the working copy in dataDir, seeding it from seedFile when it has none yet.</summary>
        public static ConnectorStore Open(string dataDir, string seedFile)
        {
            Directory.CreateDirectory(dataDir);
            var work = Path.Combine(dataDir, "data.json");
            bool seed = !File.Exists(work);
            var root = JsonNode.Parse(File.ReadAllText(seed ? seedFile : work), documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).AsObject();
            var sent = root[SentKey]?.AsObject();
            root.Remove(SentKey);
            var tables = root.ToDictionary(p => p.Key, p => p.Value.AsArray().Select(r => r.AsObject()).ToList());
            var store = new ConnectorStore(dataDir, tables);
            foreach (var p in sent ?? new JsonObject()) store._sent[p.Key] = p.Value.AsArray().Select(Str).ToHashSet();
            if (seed)
            {
                foreach (var row in tables.Values.SelectMany(l => l))
                    foreach (var p in row.ToList())
                        if (p.Value?.GetValueKind() == JsonValueKind.String) row[p.Key] = ResolveToday(p.Value.GetValue<string>());
                foreach (var staff in store.Table("Staffs")) // the data file holds plain passwords
                    staff["Password"] = Cryptography.EncryptLoginPassword((string)staff["Password"]);
                store.Save();
            }
            return store;
        }

        /// <summary>"{today}", "{today+3}", "{today-1}" become that date as yyyy-MM-dd.</summary>
        static string ResolveToday(string s) => Regex.Replace(s, @"\{today([+-]\d+)?\}",
            m => DateTime.Today.AddDays(m.Groups[1].Success ? int.Parse(m.Groups[1].Value) : 0).ToString("yyyy-MM-dd"));

        List<JsonObject> Table(string name)
        {
            if (!_tables.TryGetValue(name, out var list)) _tables[name] = list = new List<JsonObject>();
            return list;
        }

        public static string KeyOf(string table, JsonObject row) =>
            CompositeKeys.TryGetValue(table, out var keys) ? string.Join(",", keys.Select(k => Str(row[k]))) : Str(row["Id"]);

        public static string Str(JsonNode n) => n == null ? "" : n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();

        public static int Int(JsonNode n) => int.TryParse(Str(n), out var i) ? i : 0;

        /// <summary>Copies of the rows of a table that match (all rows without a filter).</summary>
        public List<JsonObject> Rows(string table, Func<JsonObject, bool> filter = null)
        {
            lock (_lock) return Table(table).Where(filter ?? (_ => true)).Select(r => r.DeepClone().AsObject()).ToList();
        }

        /// <summary>Removes the row with this sync id ("5", or "a,b" for composite tables); a later sync reports it deleted.</summary>
        public bool DropRow(string table, string key)
        {
            lock (_lock)
            {
                bool removed = Table(table).RemoveAll(r => KeyOf(table, r) == key) > 0;
                if (removed) Save();
                return removed;
            }
        }

        /// <summary>Adds a row as it is (a test may add e.g. StaffLicense rows); an Id of 0 or none gets the next id.</summary>
        public JsonObject AddRow(string table, JsonObject row)
        {
            lock (_lock)
            {
                row = row.DeepClone().AsObject();
                if (!CompositeKeys.ContainsKey(table) && Int(row["Id"]) == 0) row["Id"] = NextId(table);
                Table(table).Add(row);
                Save();
                return row.DeepClone().AsObject();
            }
        }

        /// <summary>
        /// Stores a row the app posted: an existing row (by server id, composite key, or staff and
        /// key for StaffLocalSetting) takes the posted values (a null clears the field; Created and
        /// ModTime without a date are the server's own and stay), else the row is added with the
        /// next id (and, with a prefix, the document number prefix + id), stamped Created and
        /// ModTime when it carries none. Delete flags remove it. Returns the stored row, or null
        /// when it was deleted.
        /// </summary>
        public JsonObject Upsert(string table, JsonObject posted, string numberPrefix = null)
        {
            lock (_lock)
            {
                var list = Table(table);
                int id = Int(posted["Id"]);
                var row = id > 0 ? list.FirstOrDefault(r => Int(r["Id"]) == id) : null;
                if (row == null && CompositeKeys.ContainsKey(table)) row = list.FirstOrDefault(r => KeyOf(table, r) == KeyOf(table, posted));
                if (row == null && table == "StaffLocalSetting")
                    row = list.FirstOrDefault(r => Int(r["StaffId"]) == Int(posted["StaffId"]) && Str(r["Key1"]) == Str(posted["Key1"]));
                if (posted["IsDelete"]?.GetValueKind() == JsonValueKind.True || posted["IsDeleteRecord"]?.GetValueKind() == JsonValueKind.True)
                {
                    if (row != null) list.Remove(row);
                    Save();
                    return null;
                }
                bool isNew = row == null;
                if (isNew)
                {
                    id = NextId(table);
                    list.Add(row = new JsonObject());
                }
                else id = Int(row["Id"]) > 0 ? Int(row["Id"]) : NextId(table);
                foreach (var p in posted.ToList())
                    // the app's appointment upload leaves Visible, DateFixed and AppointmentId at their defaults: the server keeps its own
                    if ((table != "Staffs" || p.Key is "Password" or "RfId") && (table != "Appointments" || p.Key is not ("Visible" or "DateFixed" or "AppointmentId"))
                        && !(p.Key is "Created" or "ModTime" && NoDate(p.Value)))
                        row[p.Key] = p.Value?.DeepClone();
                row["Id"] = id;
                row["GarrilixId"] = id;
                if (isNew && numberPrefix != null) row["DocumentNumber"] = numberPrefix + id;
                foreach (var stamp in new[] { "Created", "ModTime" })
                    if (isNew && NoDate(row[stamp])) row[stamp] = DateTime.Now.ToString("s");
                Save();
                return row.DeepClone().AsObject();
            }
        }

        /// <summary>No date: null, missing, or a non-nullable DateTime's default.</summary>
        static bool NoDate(JsonNode n) => n == null || Str(n).StartsWith("0001-01-01");

        int NextId(string table) => Math.Max(1000, Table(table).Select(r => Int(r["Id"])).DefaultIfEmpty(0).Max()) + 1;

        /// <summary>
        /// Records that a row of a table the app cannot name in its request (see SyncHandler) went to
        /// this device database; true when it had been sent before.
        /// </summary>
        public bool MarkSent(string dbGuid, string table, string key)
        {
            lock (_lock)
            {
                var k = dbGuid + "|" + table;
                if (!_sent.TryGetValue(k, out var set)) _sent[k] = set = new HashSet<string>();
                return !set.Add(key);
            }
        }

        /// <summary>Writes the working copy (after a sync has added to what devices hold).</summary>
        public void Flush() { lock (_lock) Save(); }

        public string IssueToken()
        {
            var token = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24));
            lock (_lock) _tokens[token] = DateTime.Now.AddDays(1);
            return token;
        }

        public bool CheckToken(string token)
        {
            lock (_lock) return token != null && _tokens.TryGetValue(token, out var until) && until > DateTime.Now;
        }

        /// <summary>Makes every issued token invalid, so the next authenticated call gets 401.</summary>
        public void RevokeTokens() { lock (_lock) _tokens.Clear(); }

        void Save()
        {
            var root = new JsonObject();
            foreach (var (name, rows) in _tables) root[name] = new JsonArray(rows.Select(r => (JsonNode)r.DeepClone()).ToArray());
            root[SentKey] = new JsonObject(_sent.Select(p => KeyValuePair.Create(p.Key, (JsonNode)new JsonArray(p.Value.Select(v => (JsonNode)v).ToArray()))));
            var file = Path.Combine(DataDir, "data.json");
            File.WriteAllText(file + ".tmp", root.ToJsonString(new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
            File.Move(file + ".tmp", file, true);
        }
    }
}
