/*
 * Shows checklist HTML in a Xamarin.Forms WebView and routes its Navigating event to the view
 * model. On iOS the XAML web view is swapped for one built in code and tagged by StyleId. That web
 * view is rebuilt whenever the view model's HtmlSource reports an "html" change, and a helper grid
 * stays visible until ExecuteTodoAfterRendering attaches the handler and hides it. Elsewhere the
 * XAML web view is kept and the handler is attached during construction.
 */
using System;
using NortaTro.Models;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChecklistWebViewView : ContentView
    {
        private ChecklistWebViewViewModel viewModel;
        /// <summary>
        /// False while the current web view still lacks the Navigating handler; AddiOSHelperGrid
        /// resets it for each new iOS web view.
        /// </summary>
        private bool navigationIsRegistered;
        /// <summary>
        /// Marks code-created web views so GetChecklistWebView can find them among webViewGrid's
        /// children.
        /// </summary>
        private const string iOSWebViewStyleId = "iOSWebView";

        public ChecklistWebViewView()
        {
            InitializeComponent();
            BindingContext = viewModel = ViewModelLocator.Resolve<ChecklistWebViewViewModel>();

            BaseInitialization();
        }

        public ChecklistWebViewView(List<ChecklistModel> checklistsForHtml)
        {
            InitializeComponent();
            BindingContext = viewModel = ViewModelLocator.Resolve<ChecklistWebViewViewModel>();
            viewModel.ChecklistsForHTML = checklistsForHtml;

            BaseInitialization();
        }

        private void BaseInitialization()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // The XAML web view is removed first, so the first GetNewWebView call finds no
                // tagged child and simply inserts a new one.
                webViewGrid.Children.Remove(webView);
                webView = GetNewWebView();

                AddiOSHelperGrid();


                // special handling on iOs necessary
                viewModel.HtmlSource.PropertyChanged += ViewModelHtmlSource_PropertyChanged;
            }
            else
            {
                RemoveiOSHelperGrid();

                // Called directly because the flag is still false here, so the handler goes onto
                // the XAML web view at once.
                ExecuteTodoAfterRendering(null, EventArgs.Empty);
            }

            // needs to be done after iOS handling as the ChecklistWebView will be changed above and so the view model needs the change
            viewModel.ChecklistWebView = webView;

            viewModel.AllowLandscapeOrientation();
        }

        private void ViewModelHtmlSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matched case-insensitively; any other HtmlSource property change leaves the current
            // web view in place.
            if (e.PropertyName.ToLower() == "html")
            {
                GetNewWebView();
                AddiOSHelperGrid();
            }
        }

        private WebView GetNewWebView()
        {
            WebView oldChecklistWebView = GetChecklistWebView();

            if (oldChecklistWebView != null)
                webViewGrid.Children.Remove(oldChecklistWebView);

            var checklistWebView = new WebView
            {
                Source = viewModel.HtmlSource,
                StyleId = iOSWebViewStyleId
            };
            Grid.SetRow(checklistWebView, 0);
            // Index 0 keeps the web view ahead of the other children of webViewGrid.
            webViewGrid.Children.Insert(0, checklistWebView);

            viewModel.ChecklistWebView = checklistWebView;

            return checklistWebView;
        }

        private void AddiOSHelperGrid()
        {
            iOSHelperGrid.IsVisible = true;
            navigationIsRegistered = false;
        }

        private void RemoveiOSHelperGrid()
        {
            iOSHelperGrid.IsVisible = false;
        }

        /// <summary>
        /// Attaches the handler at most once until the flag is reset; on iOS the helper grid is
        /// hidden only if a tagged web view exists.
        /// </summary>
        public void ExecuteTodoAfterRendering(object sender, EventArgs e)
        {
            if (!navigationIsRegistered)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // we need to register event to the new web view, as the html content got reloaded
                    WebView checklistWebView = GetChecklistWebView();

                    if (checklistWebView != null)
                    {
                        checklistWebView.Navigating += viewModel.ChecklistWebView_Navigating;

                        RemoveiOSHelperGrid();
                    }
                }
                else
                {
                    webView.Navigating += viewModel.ChecklistWebView_Navigating;
                }

                navigationIsRegistered = true;
            }

        }

        private WebView GetChecklistWebView()
        {
            // FirstOrDefault yields null when no child carries the tag.
            var webView = webViewGrid.Children.Where(i => i.StyleId == iOSWebViewStyleId).FirstOrDefault();
            if (webView != null)
                return (WebView)webView;
            else
                return null;
        }
    }
}
