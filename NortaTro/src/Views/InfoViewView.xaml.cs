/*
 * Code-behind for a Xamarin.Forms view whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class InfoView : ContentView
  {
    public InfoView()
    {
      // Builds the elements declared in this view's XAML.
      this.InitializeComponent();
    }
  }
}
