/*
 * Shows either a drawing pad for a signature or a fixed signature image in its place, and can show
 * or hide a name entry area. When its binding context is one of two supported view models, it
 * gives that view model a callback. The callback exports the drawn strokes as PNG bytes, or null
 * if nothing was drawn, so the view model can get the signature without holding a reference to the
 * view.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NortaTro.Helpers;
using NortaTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignaturePadView : ContentView
    {
        private bool _showNameEntry = true;
        public int? ChecklistFieldId { get; set; }

        public bool ShowNameEntry
        {
            get => _showNameEntry;
            set
            {
                _showNameEntry = value;
                SignNameEntryGrid.IsVisible = value;
            }

        }

        private ImageSource _signImageSource;
        public ImageSource SignImageSource
        {
            get => _signImageSource;

            set
            {
                _signImageSource = value;
                // A non-null image hides the pad and shows the image instead. Setting null brings
                // the pad back but leaves SignImage's old source in place.
                if (value != null)
                {
                    SignPad.IsVisible = false;
                    SignImage.Source = SignImageSource;
                }
                else
                {
                    SignPad.IsVisible = true;
                }
            }
        }

        public SignaturePadView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The callback is set again on every binding context change, so a new view model
            // always reads from this pad.
            if (BindingContext is SignatureViewModel viewModel)
            {
                viewModel.SignatureFromStream = async () => await GetSignatureFromPad();
            }
            else if (BindingContext is ChecklistWebViewViewModel webViewModel)
            {
                webViewModel.SignatureFromStream = async () => await GetSignatureFromPad();
            }
        }

        private async Task<byte[]> GetSignatureFromPad()
        {
            // An empty pad gives null rather than the bytes of a blank PNG.
            if (SignPad.Points.Count() > 0)
            {
                using (Stream stream = await SignPad.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png, false, true))
                {
                    // The using block disposes the stream once all its bytes have been read.
                    return await ImageConverter.ReadFully(stream);
                }
            }
            else
            {
                return await Task.Run(() => { return null as byte[]; });
            }
        }

        /// <summary>
        /// Removes all drawn strokes. Its (sender, EventArgs) shape lets it be attached directly to
        /// a control's event.
        /// </summary>
        public void ClearSignaturePad(object sender, EventArgs e)
        {
            SignPad.Clear();
        }
    }
}
