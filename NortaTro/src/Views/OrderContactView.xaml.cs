/*
 * Code-behind for a reusable Xamarin.Forms view whose layout comes from its paired XAML, compiled
 * at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NortaTro.Data.Entities;
using NortaTro.Models;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderContactView : ContentView
    {
        public OrderContactView()
        {
            // Builds the XAML-declared elements; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
