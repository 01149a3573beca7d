/*
 * Code-behind for a XAML content view, whose constructor builds the view from its compiled markup.
 */
using NortaTro.ViewModels;
using Telerik.XamarinForms.RichTextEditor;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;
namespace NortaTro.ContentViews
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class EditDocuTextView : ContentView
    {
        public EditDocuTextView ()
        {
            // Elements named in the markup can be used only after this call.
            InitializeComponent ();
        }
    }
}
