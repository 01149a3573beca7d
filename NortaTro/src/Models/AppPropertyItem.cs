namespace NortaTro.Models
{
    /// <summary>
    /// One key/value pair of AppProperties.xml, read with XmlSerializer.
    /// </summary>
    public class AppPropertyItem
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
