using Xamarin.Forms;

namespace NortaTro.Behaviors
{
    /// <summary>
    /// The behaviour of the wage account's month view; the view's grid takes its look from the
    /// StyleDataGrid resource.
    /// </summary>
    public class WageAccountMonthViewStyleDataGrid : Behavior<ContentView>
    {
    }
}
