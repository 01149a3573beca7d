// Stand-in for the company's connector server: the answer to POST /api/Sync. The request's
// DatabaseSchema is <root><staffid/><dbguid/>…<synctype/><table><name>X</name><id>…</id></table>…</root>
// with the ids the device holds; the answer lists, per requested table, the rows the device lacks
// ("New"), the rows it holds ("Update") and the ids the server no longer has ("Delete"), each row as
// <Data> XML whose elements are the model's property names.
using System.Text.Json.Nodes;
using System.Xml.Linq;
using static ConnectorServer.ConnectorStore;

namespace ConnectorServer
{
    public static class SyncHandler
    {
        /// <summary>Tables the app keeps only for the logged-in staff member (local column GarrilixStaffId).</summary>
        static readonly HashSet<string> StaffTables = ["Wages", "StaffDays", "StaffMonths", "StaffWageAccounts", "StaffLicense", "StaffLocalSetting"];

        /// <summary>
        /// Child tables the app cannot name in its request (its local table is OrdersPos), sent with
        /// their parent; which rows a device has is remembered per database GUID.
        /// </summary>
        static readonly Dictionary<string, string> Companions = new()
        {
            ["Orders"] = "OrderPos",
        };

        public static JsonObject Answer(ConnectorStore store, JsonObject request)
        {
            int clientId = Int(request["ClientId"]);
            var list = new JsonArray();
            try
            {
                var root = XElement.Parse(Str(request["DatabaseSchema"]));
                int staffId = int.TryParse(root.Element("staffid")?.Value, out var s) ? s : 0;
                string dbGuid = root.Element("dbguid")?.Value ?? "";
                bool getRecords = root.Element("synctype")?.Value == "GetRecords";
                foreach (var table in root.Elements("table"))
                {
                    string name = table.Element("name")?.Value ?? "";
                    var held = table.Elements("id").Select(e => e.Value.Trim()).Where(v => v != "").ToHashSet();
                    var onServer = new HashSet<string>();
                    foreach (var row in RowsFor(store, name, staffId, clientId))
                    {
                        string key = KeyOf(name, row);
                        onServer.Add(key);
                        if (name == "Orders") row["IsFavorite"] = Favorites(store, staffId, clientId).Contains(key);
                        if (!getRecords || held.Contains(key)) list.Add(Entry(name, held.Contains(key) ? "Update" : "New", key, row));
                    }
                    foreach (var gone in held.Except(onServer)) list.Add(Entry(name, "Delete", gone, null));
                    if (getRecords || !Companions.TryGetValue(name, out var child)) continue;
                    foreach (var row in RowsFor(store, child, staffId, clientId))
                    {
                        string key = KeyOf(child, row);
                        list.Add(Entry(child, dbGuid != "" && store.MarkSent(dbGuid, child, key) ? "Update" : "New", key, row));
                    }
                }
                store.Flush();
            }
            catch (System.Xml.XmlException e)
            {
                return new JsonObject { ["Id"] = 0, ["ClientId"] = clientId, ["ErrorMessage"] = "DatabaseSchema: " + e.Message, ["SyncList"] = new JsonArray() };
            }
            return new JsonObject { ["Id"] = 0, ["ClientId"] = clientId, ["ErrorMessage"] = null, ["SyncList"] = list };
        }

        static List<JsonObject> RowsFor(ConnectorStore store, string table, int staffId, int clientId) => store.Rows(table, r =>
            (clientId <= 0 || r["ClientId"] == null || Int(r["ClientId"]) == clientId) &&
            (!StaffTables.Contains(table) || Int(r["StaffId"] ?? r["GarrilixStaffId"]) == staffId));

        /// <summary>The order ids of the staff member's "FavoriteOrders" setting, as the app posts it ("12,34").</summary>
        static HashSet<string> Favorites(ConnectorStore store, int staffId, int clientId) =>
            RowsFor(store, "StaffLocalSetting", staffId, clientId).Where(r => Str(r["Key1"]) == "FavoriteOrders").SelectMany(r => Str(r["Data"]).Split(',')).ToHashSet();

        static JsonObject Entry(string table, string type, string id, JsonObject row) => new()
        {
            ["Tablename"] = table,
            ["Type"] = type,
            ["Id"] = id,
            ["Data"] = row == null ? null : ToXml(row),
        };

        /// <summary>Scalar values only (nulls, objects and lists left out); numbers and booleans in XML form.</summary>
        public static string ToXml(JsonObject row) =>
            new XElement("Data", row.Where(p => p.Value is JsonValue).Select(p => new XElement(p.Key, Str(p.Value))))
                .ToString(SaveOptions.DisableFormatting);
    }
}
