 /*
  * Code-behind for a Grid whose layout comes from XAML compiled at build time.
  */
 using Xamarin.Forms;
 using Xamarin.Forms.Xaml;
 
 namespace NortaTro.Helpers
 {
     [XamlCompilation(XamlCompilationOptions.Compile)]
     public partial class RecentlyUsedItemsTemplateGrid : Grid
     {
         public RecentlyUsedItemsTemplateGrid()
         {
             // Loads the XAML children, so put any setup code after this call.
             InitializeComponent();
         }
     }
 }
