/*
 * Moves keyboard focus among this view's four input layouts when an
 * EditProofOfPerformanceViewModel asks via MessagingCenter. The constructor builds the XAML layout
 * and then subscribes to two messages. Each handler checks the layouts in the same fixed order
 * (integer, mail, password, string) and acts only on the first match.
 */
using NortaTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextEditorView : ContentView
    {
        public TextEditorView()
        {
            InitializeComponent();

            // Focuses only the first visible layout in that order, so if integer and string are
            // both visible, integer wins. If none is visible, nothing happens.
            MessagingCenter.Subscribe<EditProofOfPerformanceViewModel>(this, "FocusEntry", (sender) =>
            {
                if (IntegerInputLayout.IsVisible == true)
                {
                    IntegerInputLayout.Focus();
                }
                else if (MailInputLayout.IsVisible == true)
                {
                    MailInputLayout.Focus();
                }
                else if (PasswordInputLayout.IsVisible == true)
                {
                    PasswordInputLayout.Focus();
                }
                else if (StringInputLayout.IsVisible == true)
                {
                    StringInputLayout.Focus();
                }
            });

            // Unfocuses only the first focused layout in the same order.
            MessagingCenter.Subscribe<EditProofOfPerformanceViewModel>(this, "UnfocusEntry", (sender) =>
            {
                if (IntegerInputLayout.IsFocused == true)
                {
                    IntegerInputLayout.Unfocus();
                }
                else if (MailInputLayout.IsFocused == true)
                {
                    MailInputLayout.Unfocus();
                }
                else if (PasswordInputLayout.IsFocused == true)
                {
                    PasswordInputLayout.Unfocus();
                }
                else if (StringInputLayout.IsFocused == true)
                {
                    StringInputLayout.Unfocus();
                }
            });
        }
    }
}
