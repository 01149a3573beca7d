// Stand-in for the company's connector server (the ERP's web API) that the NortaTro app calls:
// exactly the endpoints the app uses. Start it with
//   dotnet run --project stubs/ConnectorServer -- --urls http://127.0.0.1:5080 [--data DIR]
// Tests call Connector.Build(args), start the app on http://127.0.0.1:0, read app.Urls and steer it
// through Connector.StoreOf(app) (drop rows, refuse tokens, revoke tokens, add rows).
using System.Security;
using System.Text.Json.Nodes;
using KPMCryptography;
using static ConnectorServer.ConnectorStore;

namespace ConnectorServer
{
    public static class Connector
    {
        /// <summary>JSON upload endpoints and the sync table each stores into (and a document number prefix).</summary>
        static readonly (string Route, string Table, string Prefix)[] PostTables =
        [
            ("/api/Staffs", "Staffs", null), ("/api/Wages", "Wages", null), ("/api/Appointments", "Appointments", null),
            ("/api/AppointmentStaffAssign", "AppointmentStaffAssign", null), ("/api/StaffLocation", "StaffLocation", null),
            ("/api/Email", "Email", null), ("/api/Activity", "Activities", null), ("/api/StaffLocalSettings", "StaffLocalSetting", null),
            ("/api/ProofOfPerformance/PostProofOfPerformance", "ProofOfPerformances", null),
            ("/api/ProofOfPerformance/PostProofOfPerformancePosition", "ProofOfPerformancePos", null),
            ("/api/ProofOfPerformance/PostProofOfPerformanceChecklistAssign", "ProofOfPerformanceChecklistAssigns", null),
            ("/api/DeliveryNotes/PostDeliveryNote", "DeliveryNotes", "LS"),
            ("/api/DeliveryNotes/PostDeliveryNotePosition", "DeliveryNotePos", null),
            ("/api/docu", "Docu", null), ("/api/DocuFiles", "DocuFile", null), ("/api/DocuAttributeAssigns", "DocuAttributeAssign", null),
            ("/api/DocuChecklistAssign", "DocuChecklistAssign", null), ("/api/DocuAddressAssigns", "DocuAddressAssign", null),
            ("/api/DocumentOrderPartialGroups", "OrderPartialGroups", null),
            ("/api/DocumentOrderPartialGroupPositions", "OrderPartialGroupPositions", null),
            ("/api/DocumentOrderMemberAssign", "DocumentOrderMemberAssign", null),
        ];

        public static void Main(string[] args) => Build(args).Run();

        public static ConnectorStore StoreOf(WebApplication app) => app.Services.GetRequiredService<ConnectorStore>();

        /// <summary>Builds the server; options: --urls, --data DIR (working folder), --seed FILE (default: data.json beside the program).</summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            var dataDir = builder.Configuration["data"] ?? Path.Combine(Path.GetTempPath(), "NortaTroConnector");
            var store = ConnectorStore.Open(Path.GetFullPath(dataDir), builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
            builder.Services.AddSingleton(store);
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = null);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();

            // Every /api call except the connection test needs a token from /Token.
            app.Use(async (ctx, next) =>
            {
                var path = ctx.Request.Path;
                var auth = ctx.Request.Headers.Authorization.ToString();
                if (path.StartsWithSegments("/api") && !path.StartsWithSegments("/api/connstate")
                    && !(auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && store.CheckToken(auth[7..].Trim())))
                {
                    ctx.Response.StatusCode = 401;
                    return;
                }
                await next();
            });

            // Password grant: the credentials the app derives from the connector URL it holds (this server's own address).
            app.MapPost("/Token", async (HttpRequest req) =>
            {
                var form = req.HasFormContentType ? await req.ReadFormAsync() : null;
                string own = $"{req.Scheme}://{req.Host}{req.PathBase}";
                bool ok = form != null && !store.RefuseToken && form["grant_type"] == "password" && new[] { own, own + "/" }.Any(b =>
                    form["username"] == Cryptography.EncryptTokenUserCredentials(b, EncryptionType.garrilixUsername) &&
                    form["Password"] == Cryptography.EncryptTokenUserCredentials(b, EncryptionType.garrilixPassword));
                if (!ok)
                    return Results.Json(new Dictionary<string, string> { ["error"] = "invalid_grant", ["error_description"] = "Benutzername oder Kennwort ist falsch." }, statusCode: 400);
                var now = DateTime.Now;
                return Results.Json(new Dictionary<string, object>
                {
                    ["access_token"] = store.IssueToken(), ["token_type"] = "bearer", ["expires_in"] = 86399,
                    ["userName"] = form["username"].ToString(), [".issued"] = now.ToString("s"), [".expires"] = now.AddDays(1).ToString("s"),
                });
            });

            app.MapGet("/api/connstate", () => Results.Json(new { GarrilixMobileDBConnection = true, ApiControllerConnection = true, IsConnectAble = true }));
            app.MapGet("/api/ClientsForLogin", () => Results.Json(store.Rows("Clients")));
            app.MapGet("/api/StaffForLogin", (int clientId) => Results.Json(store.Rows("Staffs", r => Int(r["ClientId"]) == clientId)));
            app.MapPost("/api/Sync", async (HttpRequest req) => Results.Json(SyncHandler.Answer(store, await ReadJson(req))));
            app.MapPost("/api/BarcodeSearch", async (HttpRequest req) => Results.Json(BarcodeSearch(store, await ReadJson(req))));
            app.MapPost("/api/apireport", async (HttpRequest req) => Results.Json(Report.Create(store, await ReadJson(req))));

            foreach (var (route, table, prefix) in PostTables)
                app.MapPost(route, async (HttpRequest req) =>
                {
                    var posted = Normalize(table, await ReadJson(req));
                    var stored = store.Upsert(table, posted, prefix);
                    if (table == "AppointmentStaffAssign" && stored != null) // the appointment moves to the new staff member
                    {
                        int appointmentId = Int(stored["AppointmentId"]);
                        if (store.Rows("Appointments", r => Int(r["Id"]) == appointmentId).Count > 0)
                            store.Upsert("Appointments", new JsonObject { ["Id"] = appointmentId, ["StaffId"] = Int(stored["StaffId"]) });
                    }
                    return Results.Json(stored ?? posted);
                });

            foreach (var (route, folder) in new[] { ("/api/DocuFileUpload", "DocuFiles"), ("/api/FileUpload", "Signatures"), ("/api/ApiBackupUpload", "Backups") })
                app.MapPost(route, async (HttpRequest req) =>
                {
                    var file = req.HasFormContentType ? (await req.ReadFormAsync()).Files.GetFile("FileParam") : null;
                    if (file == null) return Results.Json(new { ErrorMessage = "Keine Datei im Feld FileParam.", Success = false });
                    string name = CleanFileName(file.FileName), dir = Path.Combine(store.DataDir, "Uploads", folder);
                    Directory.CreateDirectory(dir);
                    using (var fs = File.Create(Path.Combine(dir, name))) await file.CopyToAsync(fs);
                    string path = Path.Combine(dir, name);
                    return Results.Json(new { LocalFilePath = path, FileName = name, FileLength = file.Length.ToString(), ServerFilePath = path, Success = true });
                });

            // A documentation's file by its server id: the bytes uploaded under the row's file name.
            app.MapGet("/api/DocuFileDownload", (int clientId, int docuFileId) =>
            {
                var row = store.Rows("DocuFile", r => Int(r["Id"]) == docuFileId && Int(r["ClientId"]) == clientId).FirstOrDefault();
                string path = row == null ? null : Path.Combine(store.DataDir, "Uploads", "DocuFiles", CleanFileName(Str(row["Filename"])));
                return path != null && File.Exists(path) ? Results.File(path, "application/octet-stream") : Results.NotFound();
            });

            // Downloads of the rendered reports; the app fetches them without a token.
            app.MapGet("/Content/{**path}", (string path) =>
            {
                var root = Path.GetFullPath(Path.Combine(store.DataDir, "Content"));
                var full = Path.GetFullPath(Path.Combine(root, path ?? ""));
                return full.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(full)
                    ? Results.File(full, full.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? "application/pdf" : "application/octet-stream")
                    : Results.NotFound();
            });
            return app;
        }

        static async Task<JsonObject> ReadJson(HttpRequest req) => (await JsonNode.ParseAsync(req.Body)) as JsonObject ?? new JsonObject();

        public static string CleanFileName(string name)
        {
            name = Path.GetFileName(name ?? "").Trim('"', ' ');
            foreach (var c in Path.GetInvalidFileNameChars().Append(' ')) name = name.Replace(c, '_');
            return name == "" ? "upload.bin" : name;
        }

        /// <summary>
        /// The app sends local ids next to server ids (GarrilixDocuId, DocuGarrilixId, GarrilixStaffId,
        /// ModGarrilixUserId …); the server keeps the server id under the plain name the sync sends. A documentation
        /// keeps its posted StaffId: its GarrilixStaffId is the creator, which CreateUserId carries.
        /// </summary>
        static JsonObject Normalize(string table, JsonObject row)
        {
            foreach (var p in row.ToList())
            {
                string plain = p.Key.Replace("Garrilix", "");
                if (plain != p.Key && plain != "Id" && !(table == "Docu" && plain == "StaffId") && Int(p.Value) > 0) row[plain] = Int(p.Value);
            }
            if (table == "DocuFile" && row["Filename"] == null) row["Filename"] = row["FileName"]?.DeepClone();
            // A document's activity and mail states are the device's own (the server keeps none to sync back).
            row.Remove("ActivityState");
            row.Remove("MailState");
            return row;
        }

        /// <summary>Orders by Barcode, "A"+document number or "05"+ForeignId; articles by Barcode, EAN or number.</summary>
        static JsonObject BarcodeSearch(ConnectorStore store, JsonObject m)
        {
            string code = Str(m["Barcode"]).Trim();
            if (Str(m["ScanType"]) == "article")
            {
                var a = store.Rows("Articles", r => code != "" && (Str(r["Barcode"]) == code || Str(r["EAN"]) == code || Str(r["Number"]) == code)).FirstOrDefault();
                m["ReturnMessage"] = a == null ? "<root><Error>Artikel nicht gefunden.</Error></root>"
                    : $"<root><Info>Artikel {SecurityElement.Escape(Str(a["Number"]))} synched</Info></root>";
            }
            else
            {
                var o = store.Rows("Orders", r => code != "" && (Str(r["Barcode"]) == code || "A" + Str(r["DocumentNumber"]) == code || "05" + Str(r["ForeignId"]) == code)).FirstOrDefault();
                m["ReturnMessage"] = o == null ? "<root><Error>Auftrag nicht gefunden.</Error></root>"
                    : $"<root><OrderId>{Int(o["Id"])}</OrderId><Info>Auftrag {SecurityElement.Escape(Str(o["DocumentNumber"]))}</Info></root>";
            }
            return m;
        }
    }
}
