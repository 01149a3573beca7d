/*
 * Declares a XAML-compiled content view whose code-behind only builds the layout defined in its
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.ViewModels;
using static NortaTro.ViewModels.MainViewModel;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoView : ContentView
    {
        public InfoView()
        {
            // Builds the child elements declared in the XAML; named elements stay unset until this
            // runs.
            InitializeComponent();
        }
    }
}
