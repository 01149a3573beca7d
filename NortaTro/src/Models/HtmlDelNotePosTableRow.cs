/*
 * Holds one delivery-note position row as ready-made strings, including amount and position
 * number, for an HTML table.
 */
namespace NortaTro.Models
{
    public class HtmlDelNotePosTableRow
    {
        public string PosAmount { get; set; }
        public string Description { get; set; }
        public string Info { get; set; }
        public string Unit { get; set; }
        public string PosNr { get; set; }
        public string ArticleNumber { get; set; }
    }
}
