// Stand-in for the maker's KPMCryptography library: the members its callers use.
namespace KPMCryptography
{
    public enum EncryptionType
    {
        garrilixUsername,
        garrilixPassword
    }
}
