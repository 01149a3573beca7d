/*
 * Receives a token response; the lower-case property names follow the JSON keys.
 */
namespace NortaTro.Models
{
    public class TokenResult
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public int expires_in { get; set; }
        public string userName { get; set; }
        /// <summary>
        /// Newtonsoft maps the keys starting with a dot, which cannot be C# identifiers, onto
        /// issued and expires.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(".issued")]
        public string issued { get; set; }
        [Newtonsoft.Json.JsonProperty(".expires")]
        public string expires { get; set; }
        public string ErrorMessage { get; set; }

        public string refresh_token { get; set; }
    }
}
