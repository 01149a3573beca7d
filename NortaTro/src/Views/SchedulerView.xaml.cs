/*
 * Code-behind for a content view whose layout is compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SchedulerView : ContentView
	{
		public SchedulerView()
		{
			InitializeComponent();
		}
	}
}
