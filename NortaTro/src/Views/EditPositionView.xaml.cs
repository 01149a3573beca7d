/*
 * Focus changes of the description and amount fields are sent through MessagingCenter under two
 * message names, each with this view as sender and true when the field gains focus or false when
 * it loses it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    /// <summary>
    /// Tells the page (its DeliveryNotePositionsView) when one of its fields gets or loses the focus.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditPositionView : ContentView
    {
        public EditPositionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A subscriber must register with EditPositionView and bool as type arguments to receive
        /// these messages.
        /// </summary>
        private void Description_Focused(object sender, FocusEventArgs e) => MessagingCenter.Send(this, "RearrangeEditPositionView", true);

        private void Description_Unfocused(object sender, FocusEventArgs e) => MessagingCenter.Send(this, "RearrangeEditPositionView", false);

        private void Amount_Focused(object sender, FocusEventArgs e) => MessagingCenter.Send(this, "RearrangeEditPositionViewAmount", true);

        private void Amount_Unfocused(object sender, FocusEventArgs e) => MessagingCenter.Send(this, "RearrangeEditPositionViewAmount", false);
    }
}
