#pragma warning disable 1591

using System;
using System.Linq;
using Xamarin.Forms;

namespace NortaTro.Views {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class EditDocuView : global::Xamarin.Forms.ContentPage {
        
        public static string StyleIdMainViewTab = "MAIN";
        
        public static string StyleIdTextViewTab = "TEXT";
        
        public static string StyleIdFooterViewTab = "FOOTER";
        
        public static string StyleIdMembersViewTab = "MEMBERS";
        
        public static string StyleIdChecklistViewTab = "CHECKLIST";
        
        private NortaTro.ViewModels.EditDocuViewModel viewModel;

        public EditDocuView() {
            this.InitializeComponent();
            this.BindingContext = this.viewModel = NortaTro.ViewModels.Base.ViewModelLocator.Resolve<NortaTro.ViewModels.EditDocuViewModel>();
            NavigationPage.SetTitleView(this, new NortaTro.Helpers.TitleViewOrderInfo(true, false, true, true));

            if (Device.RuntimePlatform != Device.iOS)
            {
                // Checklistview blocks radiobutton-groups (this is because working with Scroll-Offsets) notes from 23.03.2022
                EditDocuTabView.Items.ElementAt(4).Content = new ChecklistWebViewView();
            }

            SetTabItemContent(EditDocuTabView.SelectedIndex);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            viewModel.BackButtonPressed();
            return true;
        }

        private void BackButton_Clicked(object sender, System.EventArgs e)
        {
            OnBackButtonPressed();
        }

        private void EditDocuTabView_SelectionChanged(object sender, Syncfusion.XForms.TabView.SelectionChangedEventArgs e)
        {
            SetTabItemContent(e.Index);
        }

        private void SetTabItemContent(int tabIndex)
        {
            try
            {
                var selectedTab = EditDocuTabView.Items.ElementAt(tabIndex);

                if (GetTabItemContent(EditDocuTabView.SelectedIndex) is null)
                {
                    var tabContent = new ContentView();

                    if (selectedTab.StyleId == StyleIdMainViewTab)
                    {
                        tabContent = new ContentViews.EditDocuMainView();
                    }
                    else if (selectedTab.StyleId == StyleIdTextViewTab)
                    {
                        tabContent = new ContentViews.EditDocuTextView();
                    }
                    else if (selectedTab.StyleId == StyleIdFooterViewTab)
                    {
                        tabContent = new ContentViews.EditDocuFooterTextView();
                    }
                    else if (selectedTab.StyleId == StyleIdMembersViewTab)
                    {
                        tabContent = new ContentViews.EditDocuMembersView();
                    }
                    // Checklistview blocks radiobutton-groups if in tab (this is because working with Scroll-Offsets) notes from 23.03.2022
                    else if (selectedTab.StyleId == StyleIdChecklistViewTab && Device.RuntimePlatform == Device.iOS)
                    {
                        tabContent = new ChecklistWebViewView();
                    }

                    EditDocuTabView.Items.ElementAt(tabIndex).Content = tabContent;
                }
            }
            catch (Exception)
            {
            }
        }

        private View GetTabItemContent(int tabIndex)
        {
            return EditDocuTabView.Items.ElementAt(tabIndex).Content;
        }
    }
}
