/*
 * Code-behind for a XAML-compiled content view that adds no behavior beyond loading its markup.
 */
using NortaTro.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordView : ContentView
    {
        public ChangePasswordView()
        {
            // Loads the XAML-declared elements; named fields are null before this call.
            InitializeComponent();
        }
    }
}
