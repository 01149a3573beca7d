/*
 * Chooses the app's first page at startup and moves between pages by view-model type.
 * InitializeAsync reads the login state from static App fields and Application properties, falling
 * back to an XML file on platforms other than iOS, and then calls NavigateToAsync. That call maps
 * the view-model type to its view by name, creates the page, makes it a new root or pushes it, and
 * then initializes the view model with the parameter. Further members trim the navigation stack,
 * pop pages, and write log rows to the local SQLite database with retries.
 */
using NortaTro.Converters;
using NortaTro.Views;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.ViewModels;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Polly;
using SQLite;
using Xamarin.Forms;
using NortaTro.Models;
using System.Collections.Generic;

namespace NortaTro.Services.Navigation
{
    /// <summary>
    /// NavigationService for ViewModels
    /// </summary>
    public class NavigationService : INavigationService
    {
        #region Feld
        /// <summary>
        /// This converter is created in InitializeAsync, so it is null until that method has run;
        /// it turns the stored isLoggedIn string into a bool.
        /// </summary>
        public StringToBoolConverter _string2boolConverter;
        #endregion
        #region Properties
        public ViewModelBase PreviousPageViewModel
        {
            get
            {
                var mainPage = Application.Current.MainPage as NavigationPage;
                // Index Count - 2 is the page just below the visible one, so the main page must be
                // a NavigationPage holding at least two pages. For example, the stack [Main,
                // Detail] returns Main's view model.
                var viewModel = mainPage.Navigation.NavigationStack[mainPage.Navigation.NavigationStack.Count - 2].BindingContext;
                return viewModel as ViewModelBase;
            }
        }
        #endregion
        public async Task InitializeAsync()
        {
            _string2boolConverter = new StringToBoolConverter();

            // These values are kept in locals so they can be refreshed after the file fallback and
            // then used for both the debug log and the routing decision.
            var garrilixStaffId = App.garrilixStaffId;
            var clientId = App.clientId;
            var isLoggedIn = App.isLoggedIn;
            // The connector URL is null if "kplusconnectorurl" was never set.
            var connectorUrl = Application.Current.Properties.TryGetValue("kplusconnectorurl", out object connectorUrlValue)
                ? connectorUrlValue as string : null;

            if (Device.RuntimePlatform != "iOS")
            {
                // The fallback runs when any login value is missing, or when the flag converts to
                // true but the staff id is 0. Because || short-circuits, Convert is only reached
                // once isLoggedIn is non-empty.
                if (string.IsNullOrEmpty(isLoggedIn)
                        || clientId == 0
                        || string.IsNullOrEmpty(connectorUrl)
                        || ((bool)_string2boolConverter.Convert(isLoggedIn, null, null, null)
                            && garrilixStaffId == 0))
                {
                    //Wenn die Properties im Application.Current.Properties gelöscht wurden
                    //wird nochmals der Versuch unternommen die Infos aus dem File auszulesen
                    await this.LoadAppPropertiesFromFile();
                    // Reading the App fields again picks up whatever LoadAppPropertiesFromFile set
                    // through App.SetProperties and App.InitializeProperties.
                    garrilixStaffId = App.garrilixStaffId;
                    clientId = App.clientId;
                    isLoggedIn = App.isLoggedIn;
                    connectorUrl = Application.Current.Properties.TryGetValue("kplusconnectorurl", out connectorUrlValue)
                        ? connectorUrlValue as string : null;
                }
            }

            //DEBUG
            if (Device.RuntimePlatform == "UWP")
            {
                // On UWP, each run of this method appends the four values to Log.log in the local
                // application data folder.
                using (StreamWriter sw = new StreamWriter(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Log.log"), true))
                {
                    sw.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " - Navigation Service - Initialize Async - kpluStaffId: " + garrilixStaffId.ToString());
                    sw.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " - Navigation Service - Initialize Async - clientId: " + clientId.ToString());
                    sw.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " - Navigation Service - Initialize Async - isLoggedIn: " + isLoggedIn);
                    sw.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " - Navigation Service - Initialize Async - connectorUrl: " + connectorUrl);
                }
            }

            // The main page needs a staff id, a client id, a connector URL and isLoggedIn true;
            // it shows appointment notices as after a login.
            if (garrilixStaffId > 0 && clientId > 0 && !string.IsNullOrEmpty(connectorUrl)
                && (bool)_string2boolConverter.Convert(isLoggedIn, null, null, null))
            {
                App.showAppointmentNotifications = true;
                await NavigateToAsync<MainViewModel>();
            }
            else if (Device.RuntimePlatform != "Android")
            {
                // Outside Android, a missing connector URL sends the user to enter it first; when
                // a URL is stored, the login page follows.
                if (!string.IsNullOrEmpty(connectorUrl))
                {
                    await NavigateToAsync<LoginViewModel>();
                }
                else
                {
                    await NavigateToAsync<ConnectorUrlEntryViewModel>();
                }
            }
            else
            {
                // Android always falls back to the login page, whether or not a connector URL is
                // stored.
                await NavigateToAsync<LoginViewModel>();
            }
        }

        #region Navigate
        /// <summary>
        /// Navigates to a given ViewController with/without parameter
        /// </summary>
        public Task NavigateToAsync<TViewModel>() where TViewModel : ViewModelBase
        {
            // The type parameter only selects the page, and a null parameter is passed on to the
            // view model's InitializeAsync.
            return InternalNavigateToAsync(typeof(TViewModel), null);
        }

        public Task NavigateToAsync<TViewModel>(object parameter) where TViewModel : ViewModelBase
        {
            return InternalNavigateToAsync(typeof(TViewModel), parameter);
        }
        #endregion
        #region Remove
        /// <summary>
        /// Remove last the page from the BackStack
        /// </summary>
        public Task RemoveLastFromBackStackAsync()
        {
            var mainPage = Application.Current.MainPage as NavigationPage;
            if (mainPage != null && mainPage.Navigation.NavigationStack.Count > 1)
            {
                // Removes the page under the visible one, so [A, B, C] becomes [A, C]; a stack
                // with a single page is left alone.
                mainPage.Navigation.RemovePage(mainPage.Navigation.NavigationStack[mainPage.Navigation.NavigationStack.Count - 2]);
            }

            return Task.FromResult(true);
        }
        /// <summary>
        /// Remove all pages but the main page from the BackStack
        /// </summary>
        public Task RemoveAllButRootFromBackStackAsync()
        {
            var mainPage = Application.Current.MainPage as NavigationPage;
            if (mainPage != null)
            {
                // Walks down from the page under the top to index 1, so both the root at index 0
                // and the visible page stay: [A, B, C, D] becomes [A, D]. Removing from the
                // highest index down keeps the remaining indices valid.
                for (int i = mainPage.Navigation.NavigationStack.Count - 2; i >= 1; i--)
                {
                    var page = mainPage.Navigation.NavigationStack[i];
                    mainPage.Navigation.RemovePage(page);
                }
            }

            return Task.FromResult(true);
        }
        /// <summary>
        /// Remove all pages from the BackStack
        /// </summary>
        public Task RemoveBackStackAsync()
        {
            var mainPage = Application.Current.MainPage as NavigationPage;
            if (mainPage != null)
            {
                // Same walk as above but continuing down to index 0, so only the visible page
                // remains: [A, B, C] becomes [C].
                for (int i = mainPage.Navigation.NavigationStack.Count - 2; i >= 0; i--)
                {
                    var page = mainPage.Navigation.NavigationStack[i];
                    mainPage.Navigation.RemovePage(page);
                }
            }

            return Task.FromResult(true);
        }
        #endregion
        #region Private functions
        private async Task InternalNavigateToAsync(Type viewModelType, object parameter)
        {
            Page page = CreatePage(viewModelType, parameter);

            // Login, URL-entry and main pages each start a fresh NavigationPage, so back
            // navigation cannot reach earlier pages; every other page is pushed onto the current
            // stack.
            if (page is LoginView || page is ConnectorUrlEntryView)
            {
                //Set as MainPage
                Application.Current.MainPage = new NavigationPage(page);
            }
            else
            {
                var navigationPage = Application.Current.MainPage as NavigationPage;
                if (navigationPage != null)
                {
                    if (page is MainView)
                    {
                        //Set as MainPage
                        Application.Current.MainPage = new NavigationPage(page);
                    }
                    else
                    {
                        await navigationPage.PushAsync(page);
                    }
                }
                else
                {
                    // When the main page is not a NavigationPage, for example on first start, the
                    // new page becomes the root of a new one.
                    Application.Current.MainPage = new NavigationPage(page);
                }
            }

            // The view model is initialized only after the page is shown. The page's constructor
            // must set a ViewModelBase as BindingContext, or this call fails on null.
            await (page.BindingContext as ViewModelBase).InitializeAsync(parameter);
        }
        private Type GetPageTypeForViewModel(Type viewModelType)
        {
            // Views are found by naming convention: every "Model" is removed from the full name,
            // so NortaTro.ViewModels.LoginViewModel becomes NortaTro.Views.LoginView, looked up in
            // the view model's assembly.
            var viewName = viewModelType.FullName.Replace("Model", string.Empty);
            var viewAssemblyName = viewModelType.GetTypeInfo().Assembly.FullName;
            var viewType = Type.GetType(string.Format(CultureInfo.InvariantCulture, "{0}, {1}", viewName, viewAssemblyName));
            return viewType;
        }
        private Page CreatePage(Type viewModelType, object parameter)
        {
            Type pageType = GetPageTypeForViewModel(viewModelType);
            if (pageType == null)
            {
                // A view model without a matching view stops navigation with an exception instead
                // of returning null.
                throw new Exception($"Cannot locate page type for {viewModelType}");
            }

            // Pages need a public parameterless constructor; the parameter reaches the view model
            // only later, through InitializeAsync.
            Page page = Activator.CreateInstance(pageType) as Page;
            return page;
        }
        #endregion

        #region Write log
        public async Task WriteLog(string className, string methodeName, string exception, string message, LogLevel logLevel)
        {
            // Any failure here, including running out of retries, is swallowed so that logging
            // never interrupts the caller.
            try
            {
                // Nothing is logged while the database file does not exist yet.
                if (!File.Exists(App.DbPath))
                {
                    return;
                }
                // Each call opens its own connection, with DateTime values stored as ticks.
                var database = new SQLite.SQLiteAsyncConnection(App.DbPath, storeDateTimeAsTicks: true);
                var logEntry = new NortaTro.Data.Entities.Log();
                logEntry.Level = logLevel.ToString();
                logEntry.Logged = DateTime.Now;
                logEntry.Message = message;
                logEntry.Exception = exception;
                logEntry.StaffName = App.staffName;
                logEntry.GarrilixStaffId = App.garrilixStaffId;
                logEntry.ClassName = className;
                logEntry.MethodeName = methodeName;

                //Retry da DBException 
                await AttemptAndRetry(() => database.InsertAsync(logEntry));
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// DB - Retry
        /// </summary>
        protected async Task<T> AttemptAndRetry<T>(Func<Task<T>> action, int numRetries = 10)
        {
            // Only SQLiteException triggers a retry; with the default of 10 the action runs up to
            // 11 times. Any other exception, or the last SQLiteException, propagates to the
            // caller.
            return await Policy.Handle<SQLiteException>().WaitAndRetryAsync(numRetries, PollyDelay).ExecuteAsync(action);
        }

        /// <summary>
        /// DB - Backing off
        /// </summary>
        static TimeSpan PollyDelay(int attemptNumber)
        {
            // Exponential back-off in milliseconds: attempts 1, 2 and 3 wait 2, 4 and 8 ms, and
            // attempt 10 waits 1024 ms, about 2 seconds in total.
            return TimeSpan.FromMilliseconds(Math.Pow(2, attemptNumber));
        }
        #endregion

        #region Load properties
        /// <summary>
        /// Reads the app properties from the file
        /// if there are any. If there are any - then its
        /// set to 'Application.Current.Properties'
        /// If SetProperties() dont work, its a way 
        /// to set the Property without using the 
        /// Settings Page.
        /// </summary>
        public async Task<bool> LoadAppPropertiesFromFile()
        {
            try
            {
                string localFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string filePath = Path.Combine(localFolder, "AppProperties.xml");

                if (File.Exists(filePath))
                {
                    // The file holds a serialized List<AppPropertyItem>; the reader detects the
                    // encoding from a byte order mark and otherwise assumes UTF-8.
                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(List<AppPropertyItem>));

                    List<AppPropertyItem> propItems = null;
                    using (var platformReader = new StreamReader(filePath, System.Text.Encoding.UTF8, true))
                    {
                        propItems = (List<AppPropertyItem>)serializer.Deserialize(platformReader);
                    }

                    if (propItems != null)
                    {
                        foreach (var item in propItems)
                        {
                            // The items are applied in file order, and App.InitializeProperties
                            // runs once after all of them are set.
                            await App.SetProperties(item.Key, item.Value);
                        }

                        App.InitializeProperties();
                    }

                    // True only means the file was found and read, and a null list still returns
                    // true; a missing file or any error while reading returns false.
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Navigate to the root of the NavigationStack
        /// </summary>
        public async Task NavigateToRootAsync()
        {
            var mainPage = Application.Current.MainPage as NavigationPage;
            if (mainPage != null)
            {
                // Does nothing when the main page is not a NavigationPage.
                await mainPage.PopToRootAsync();
            }
        }

        /// <summary>
        /// Navigate to the last page in the NavigationStack
        /// </summary>
        public async Task GoBackAsync(bool modal = false)
        {
            var mainPage = Application.Current.MainPage;
            if (mainPage != null)
            {
                // The modal flag pops from the modal stack, where the scanning service places the
                // UWP scanner page.
                if (modal)
                {
                    await mainPage.Navigation.PopModalAsync();
                }
                else
                {
                    await mainPage.Navigation.PopAsync();
                }
            }
        }
    }
}
