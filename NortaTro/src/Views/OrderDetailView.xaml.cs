/*
 * Code-behind for a content view whose XAML layout is compiled at build time and loaded on
 * construction.
 */
using NortaTro.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderDetailView : ContentView
    {
        public OrderDetailView()
        {
            // Builds the view's elements from its XAML; skipping this leaves the view empty.
            InitializeComponent();
        }
    }
}
