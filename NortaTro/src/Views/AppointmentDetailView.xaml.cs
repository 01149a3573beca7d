/*
 * Code-behind for a Xamarin.Forms content view whose XAML is compiled at build time.
 */
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppointmentDetailView : ContentView
    {
        public AppointmentDetailView()
        {
            // Builds the controls declared in the paired XAML, so it must run before any of them
            // are used.
            InitializeComponent();
        }
    }
}
