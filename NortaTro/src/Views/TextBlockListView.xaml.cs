/*
 * Backs a content view whose layout is defined in XAML, compiled at build time because of the
 * attribute, with no added logic.
 */
using NortaTro.Models;
using NortaTro.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextBlockListView : ContentView
    {
        public TextBlockListView()
        {
            // Creates the children declared in XAML; without this call the view would render
            // empty.
            InitializeComponent();
        }
    }
}
