/*
 * Forwards document-type picker changes from this content view to the view model bound to its
 * enclosing Syncfusion tab view.
 */
using NortaTro.Data.Entities;
using NortaTro.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditDocuMainView : ContentView
    {
        public EditDocuMainView()
        {
            InitializeComponent();
        }

        void DocuTypePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The picker can change before this view is attached to a parent.
            if (Parent != null)
            {
                try
                {
                    // The parent tab view's BindingContext supplies the view model, which receives
                    // the tab view itself.
                    Syncfusion.XForms.TabView.SfTabView tabView = Parent as Syncfusion.XForms.TabView.SfTabView;
                    (tabView.BindingContext as EditDocuViewModel).DocuTypeChanged(tabView);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
