using System;
using SQLite;

namespace NortaTro.Models
{
    /// <summary>
    /// Bearer token of the connector and the time it stops being used. HttpRequestService builds
    /// it from the /Token answer (TokenResult.access_token, issue time plus one day); the table
    /// exists so the token can be inspected in the database view.
    /// </summary>
    [Table("AccessToken")]
    public class AccessToken
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Token { get; set; }
        public DateTime ExpirationDate { get; set; }
    }
}
