/*
 * Code-behind for a content view whose layout is compiled from XAML at build time.
 */
using NortaTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoView : ContentView
	{
        public InfoView ()
		{
			// Builds the child elements declared in the XAML markup.
			InitializeComponent ();
        }
    }
}
