/*
 * A Xamarin.Forms content view whose layout comes entirely from its XAML, which is compiled at
 * build time.
 */
using NortaTro.ViewModels;
using Telerik.XamarinForms.RichTextEditor;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.ContentViews {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditDocuFooterTextView : ContentView {
        public EditDocuFooterTextView() {
            // Builds the controls declared in XAML, which do not exist until this call runs.
            InitializeComponent();
        }
    }
}
