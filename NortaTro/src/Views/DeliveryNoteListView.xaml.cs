/*
 * Code-behind for a Xamarin.Forms view compiled from XAML, adding no logic beyond loading its
 * markup.
 */
using NortaTro.ViewModels;
using Plugin.Media;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryNoteListView : ContentView
    {
        #region --- constructor ---

        public DeliveryNoteListView()
        {
            // Builds the controls declared in the paired XAML; named elements stay null until this
            // runs.
            InitializeComponent();
        }

        #endregion
    }
}
