namespace NortaTro.Models
{
    /// <summary>
    /// Result of a connection check. The connector answers with the *Connection flags as JSON;
    /// IsConnectAble and the error fields are filled in by the app.
    /// </summary>
    public class ConnectionResult
    {
        public bool IsConnectAble { get; set; }
        public bool GarrilixMobileDBConnection { get; set; }
        public bool ApiControllerConnection { get; set; }
        public string ApiControllerErrorString { get; set; }
        public bool OtherErrors { get; set; }
        public string OtherErrorString { get; set; }
    }
}
