/*
 * Code-behind for a Xamarin.Forms view whose constructor only loads its compiled XAML layout.
 */
using Syncfusion.ListView.XForms;
using NortaTro.Models;
using NortaTro.ViewModels;
using Syncfusion.DataSource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MailSelectionView : ContentView
    {
        public MailSelectionView()
        {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
