using NortaTro.Models;
using NortaTro.Models.Data;
using NortaTro.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProofOfPerformanceChecklistsView : ContentView
    {
        public ProofOfPerformanceChecklistsView()
        {
            InitializeComponent();
            BindingContextChanged += PopChecklistsView_BindingContextChanged;
        }

        void PopChecklistsView_BindingContextChanged(object sender, EventArgs e)
        {
            try
            {
                if (BindingContext is ProofOfPerformanceViewModel)
                {
                    for(int i = ((ProofOfPerformanceViewModel)BindingContext).ChecklistViewModels.Count - 1; i >= 0; i--)
                    {
                        if (((ProofOfPerformanceViewModel)BindingContext).RemovedChecklists.Where(x => x.Name == ((ProofOfPerformanceViewModel)BindingContext).ChecklistViewModels[i].Checklist.Name).FirstOrDefault() != null)
                        {
                            ((ProofOfPerformanceViewModel)BindingContext).ChecklistViewModels.RemoveAt(i);
                        }
                    }

                    foreach(var checklist in ((ProofOfPerformanceViewModel)BindingContext).ChecklistViewModels)
                    {
                        checklist.AfterUnload();

                        checklist.BindingContext = BindingContext;
                        setDataBindingContextForControl(checklist);
                    }
                }
            }
            catch(Exception ex)
            {
#if DEBUG
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                Acr.UserDialogs.UserDialogs.Instance.Alert(ex.Message, Helpers.Constants.AppName(), ResourceExtension.Translate("OK"));
#endif
            }
            
        }

        private void setDataBindingContextForControl(dynamic control)
        {
            try
            {
                var il = control.GetType().GetMethod("GetObject", System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.Instance);
                var bindingContext = (object[])il.Invoke(control, new object[] { 3 });

                // Set the binding context.
                control.BindingContext = bindingContext[0];

                // Iterate through each child.
                foreach (var o in bindingContext)
                {
                    //Setting Bindingcontext if it is ListView
                    if (control.GetType().ToString().Contains("SfListView"))
                    {
                        control.DataSource.BeginInit();
                        foreach (var result in control.DataSource.SourceCollection)
                        {
                            setDataBindingContextForControl(result);
                        }
                        control.DataSource.EndInit();
                    }
                    //Setting Bindingcontext if it is TabItem
                    if (control.GetType().ToString().Contains("TabItem"))
                    {
                        object _contentFieldValue = control.Content;
                        ((View)_contentFieldValue).BindingContext = control.BindingContext;
                    }
                    setDataBindingContextForControl(control[o]);
                }
            }
            catch
            {
            }
        }
    }
}
