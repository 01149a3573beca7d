/*
 * Holds a single string key with its string value.
 */
namespace NortaTro.Models
{
    public class StaffLocalSettingAppProperty
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
