// Stand-in for the company's connector server: POST /api/apireport. Renders a small PDF of the
// stored document (delivery note, proof of performance or documentation) with its positions and,
// when uploaded, its signature, stores it under Content/Reports/{client}/ and answers the
// ReportModel with UrlPath, PdfFileSize and DestReportName.
using System.Text.Json.Nodes;
using SkiaSharp;
using static ConnectorServer.ConnectorStore;

namespace ConnectorServer
{
    public static class Report
    {
        public static JsonObject Create(ConnectorStore store, JsonObject m)
        {
            int id = Int(m["DocumentGarrilixId"]);
            var (head, pos, title) = Int(m["BaseDocumentType"]) switch
            {
                1 => ("DeliveryNotes", "DeliveryNotePos", "Lieferschein"),
                2 => ("ProofOfPerformances", "ProofOfPerformancePos", "Regiebericht"),
                3 => ("Docu", "Docu", "Dokumentation"),
                _ => (null, null, null),
            };
            var doc = head == null ? null : store.Rows(head, r => Int(r["Id"]) == id).FirstOrDefault();
            if (doc == null)
            {
                m["ErrorMessage"] = "Beleg nicht gefunden.";
                return m;
            }
            var positions = head == "Docu" ? store.Rows(pos, r => Int(r["ParentId"]) == id) : store.Rows(pos, r => Int(r["HeaderId"]) == id);
            var order = store.Rows("Orders", r => Int(r["Id"]) == Int(doc["OrderId"] ?? m["OrderGarrilixId"])).FirstOrDefault();
            string number = Str(doc["DocumentNumber"] ?? doc["Number"] ?? m["DocumentNumber"]);
            string name = string.IsNullOrWhiteSpace(Str(m["FileName"])) ? $"{title}_{number}.pdf" : Connector.CleanFileName(Str(m["FileName"]));
            string rel = $"Content/Reports/{Int(m["ClientId"])}/{name}";
            string path = Path.Combine(store.DataDir, rel);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string signature = Path.Combine(store.DataDir, "Uploads", "Signatures", Connector.CleanFileName(Str(m["SignatureFilePath"])));

            var lines = new List<(string Text, float Size)> { ($"{title} {number}", 18) };
            void Add(string text, float size = 11) { foreach (var l in (text ?? "").Replace("\r", "").Split('\n')) if (l.Trim() != "") lines.Add((l, size)); }
            Add("Datum: " + Str(doc["Date"] ?? doc["DocuDate"] ?? doc["Created"]));
            if (order != null) Add($"Auftrag {Str(order["DocumentNumber"])}: {Str(order["Subject"])}");
            Add(Str(doc["Name1"] ?? order?["Name1"]));
            Add(Str(doc["Street"] ?? order?["Street"]));
            Add($"{Str(doc["ZipCode"] ?? order?["ZipCode"])} {Str(doc["Location"] ?? order?["Location"])}");
            Add(Str(doc["Subject"]), 13);
            Add(Str(doc["HeaderText"] ?? doc["Text"]));
            foreach (var p in positions.OrderBy(p => Int(p["Sort"] ?? p["PositionNumber"])))
                Add(head == "Docu" ? $"- {Str(p["Subject"])} {Str(p["Text"])}" : $"{Str(p["PositionNumber"])}  {Str(p["Description"])}  {Str(p["Amount"])} {Str(p["Unit"])}");
            Add(Str(doc["FooterText"]));
            Render(path, lines, File.Exists(signature) ? signature : null);

            m["UrlPath"] = rel;
            m["PdfFileSize"] = new FileInfo(path).Length;
            m["DestReportName"] = name;
            m["ErrorMessage"] = null;
            return m;
        }

        static void Render(string path, List<(string Text, float Size)> lines, string signature)
        {
            using var stream = new SKFileWStream(path);
            using var pdf = SKDocument.CreatePdf(stream);
            using var paint = new SKPaint { IsAntialias = true, Color = SKColors.Black, Typeface = SKTypeface.Default };
            var canvas = pdf.BeginPage(595, 842);
            float y = 60;
            foreach (var (text, size) in lines)
            {
                if (y > 790) { pdf.EndPage(); canvas = pdf.BeginPage(595, 842); y = 60; }
                paint.TextSize = size;
                canvas.DrawText(text, 50, y, paint);
                y += size * 1.6f;
            }
            if (signature != null)
            {
                using var bitmap = SKBitmap.Decode(signature);
                if (bitmap != null)
                {
                    if (y > 700) { pdf.EndPage(); canvas = pdf.BeginPage(595, 842); y = 60; }
                    canvas.DrawBitmap(bitmap, SKRect.Create(50, y + 10, 200, 200f * bitmap.Height / Math.Max(1, bitmap.Width)));
                }
            }
            pdf.EndPage();
            pdf.Close();
        }
    }
}
