// Stand-in for Telerik.XamarinForms.DataGrid: MainViewModel imports Telerik.XamarinForms.DataGridCommon.Commands and
// uses nothing of it.
namespace Telerik.XamarinForms.DataGridCommon.Commands
{
    public static class NamespaceMarker
    {
    }
}
