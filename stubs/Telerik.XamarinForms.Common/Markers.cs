// Stand-in for Telerik.XamarinForms.Common: DocuView imports Telerik.XamarinForms.Common.Data and uses nothing of it.
namespace Telerik.XamarinForms.Common.Data
{
    public static class NamespaceMarker
    {
    }
}
