/*
 * Keeps the administrator role name as a compile-time constant.
 */
namespace NortaTro.Models
{
    public class RoleNames
    {
        public const string ROLE_ADMINISTRATOR = "Administrator";
    }
}
