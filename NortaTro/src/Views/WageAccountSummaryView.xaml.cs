/*
 * A Xamarin.Forms content view whose layout is declared in XAML and compiled at build time.
 */
using System.Diagnostics.CodeAnalysis;
using NortaTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WageAccountSummaryView : ContentView
    {
        public WageAccountSummaryView()
        {
            // Builds the XAML-declared element tree; without this call the view shows nothing.
            InitializeComponent();
        }
    }
}
