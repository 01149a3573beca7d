/*
 * A reusable Xamarin.Forms content view whose layout comes from its paired, build-time compiled
 * XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NortaTro.Data.Entities;
using NortaTro.ViewModels;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectTextBlockView : ContentView
    {
		public SelectTextBlockView()
		{
			// Loads the XAML-declared layout into this view.
			InitializeComponent();
		}
	}
}
