namespace NortaTro.Models
{
    /// <summary>
    /// Navigation parameter for the login page; Logout true means the user logged out.
    /// </summary>
    public class LogoutParameter
    {
        public bool Logout { get; set; }
    }
}
