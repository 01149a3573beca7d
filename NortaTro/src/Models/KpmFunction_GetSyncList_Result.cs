namespace NortaTro.Models
{
    /// <summary>
    /// One entry of the server's change list. Type is "New", "Update" or "Delete"; Id is the
    /// server id as text (for assign tables a comma separated id pair); Data is the record as XML
    /// wrapped in a &lt;Data&gt; element.
    /// </summary>
    public class KpmFunction_GetSyncList_Result
    {
        public string Tablename { get; set; }
        public string Id { get; set; }
        public string Type { get; set; }
        public string Data { get; set; }
    }
}
