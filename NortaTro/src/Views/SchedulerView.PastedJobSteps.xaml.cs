/*
 * Builds part of a scheduling view in code. On construction it fills the appointment date text,
 * and it provides a job-step suggestion box that loads its items on demand and a template for
 * showing appointments. It also forwards the items picked in the abnormality and measurement lists
 * to the view model. Items for the Jobs box arrive lazily: its data source raises a fetch request,
 * DataFetchRequestedEvent passes it to LoadCustomers, and LoadCustomers appends entries. Both tap
 * handlers store the latest pick in the shared AppointmentModel property and expect BindingContext
 * to be a SchedulerViewModel.
 */
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.ViewModels.ContentViews;
using Syncfusion.XForms.Buttons;
using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.SfBusyIndicator.XForms;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.SfListView.XForms;
using Syncfusion.SfNumericTextBox.XForms;
using Syncfusion.SfPdfViewer.XForms;
using Syncfusion.SfTabView.XForms;
using Syncfusion.SfComboBox.XForms;
using Syncfusion.SfPicker.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfCalendar.XForms;
using NortaTro.ViewModels;
using Syncfusion.DataSource;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Syncfusion.SfBadgeView.XForms;
using Syncfusion.XForms.TextInputLayout;

namespace NortaTro.Views
{
    public partial class SchedulerView : ContentView
    {
        public SchedulerView()
        {
            InitializeComponent();


            // Date_Appointment is created by InitializeComponent, so this must follow it; .Date
            // drops the time part before formatting with AppSettings.DateFormat.
            this.Date_Appointment.DateText = DateTime.Now.Date.ToString(@AppSettings.DateFormat);
        }


        private void InitJobs() {
            var to_products = new TextInputLayout
            {
                Margin = new Thickness(10, 0, 10, 0),
                FocusLineThickness = 2,
                HintTextColor = Color.Black,
                ContainerBackgroundColor = Color.White,
                ContainerType = ContainerType.Filled,
                HasError = false,
                HintLineColor = Color.Black,
                FocusedLineColor = Color.Black,
                ErrorText = ""
            };
            // The list shows Description, while DataSourceItemPath makes Jobname the selected
            // value; Contains search lets typing "ir" match "Mir".
            var pickerJob = new SfComboBox()
            {
                DataSource = new List<NortaTro.Models.JobStepsModel>
                   {
                   new NortaTro.Models.JobStepsModel {  Description = "Svit", Jobname = "JOB STEP" },
                   new NortaTro.Models.JobStepsModel {  Description = "Mir", Jobname = "JOB STEP" },
                   new NortaTro.Models.JobStepsModel {  Description = "Nauka", Jobname = "JOB STEP" }
                   },
                DisplayMemberPath = "Description",
                DataSourceItemPath = "Jobname",
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                UseTextBoxDisplay = false,
                Placeholder = "Job",
                IsEditableMode = true,
                IsFilterEnabled = true,
                TextSearchMode = Syncfusion.SfComboBox.XForms.TextSearchMode.Contains,
                HighlightedSuggestionBackgroundColor = Color.FromHex("#f8f8f8"),
                DefaultSuggestionBackgroundColor = Color.FromHex("#f8f8f8")
            };
            pickerJob.TextChanged += OnComboBoxTextChanged;
            EnumerableDataSource<NortaTro.Models.JobStepsModel> apiDataSource = new EnumerableDataSource<NortaTro.Models.JobStepsModel>();
            // The handler passes the event args on unchanged, so the count the source asks for
            // decides how many items are appended.
            apiDataSource.DataFetchRequested += (s, e) =>
            {
                this.DataFetchRequestedEvent(e);
            };
            // LoadCustomers casts Jobs.DataSource back to EnumerableDataSource<JobStepsModel>, so
            // a source of any other type set here would make that cast throw InvalidCastException.
            this.Jobs.DataSource = apiDataSource;
            this.Jobs.DisplayMemberPath = "Description";
            this.Jobs.DataSourceItemPath = "Jobname";
            this.Jobs.DefaultSuggestionBackgroundColor = Color.FromHex("#f8f8f8");  
            this.Jobs.HighlightedSuggestionBackgroundColor = Color.FromHex("#f8f8f8");  
        }

        /// <summary>
        /// The factory runs once per displayed item; each label binds to a property of that item's
        /// binding context, stacked top to bottom in the order listed.
        /// </summary>
        private DataTemplate CreateAppointmentTemplate()
        {
            return new DataTemplate(() =>
            {
                var staffName = new Label();
                staffName.SetBinding(Label.TextProperty, "StaffName");
                var typeString = new Label();
                typeString.SetBinding(Label.TextProperty, "TypeString");
                var stateString = new Label();
                stateString.SetBinding(Label.TextProperty, "StateString");
                var subject = new Label();
                subject.SetBinding(Label.TextProperty, "Subject");
                var dateString = new Label();
                dateString.SetBinding(Label.TextProperty, "DateString");
                var orderNumber = new Label();
                orderNumber.SetBinding(Label.TextProperty, "OrderNumber");
                var orderName1 = new Label();
                orderName1.SetBinding(Label.TextProperty, "OrderName1");
                var deliveryAddress = new Label();
                deliveryAddress.SetBinding(Label.TextProperty, "OrderAddressDeliveryTextLine");

                return new StackLayout
                {
                    Children = { staffName, typeString, stateString, subject, dateString, orderNumber, orderName1, deliveryAddress }
                };
            });
        }

        private void OnTimeTapped(object sender, EventArgs e)
        {
            IsTimePickerVisible = !IsTimePickerVisible;
        }


        private void OnComboBoxTextChanged(object sender, EventArgs e)
        {
            try
            {



            }
            catch (Exception)
            {
                throw;
            }
        }

        private void LoadCustomers(int count)
        {
            // The range is 1 to count inclusive, so a count of 3 appends three identical "Sum"
            // entries and a count of 0 or less appends none.
            for (int i = 1; i <= count; i++)
            {
                var customer = new NortaTro.Models.JobStepsModel
                {
                    Description = "Sum",
                    Jobname = "JOB STEP"
                 };


                ((EnumerableDataSource<NortaTro.Models.JobStepsModel>)Jobs.DataSource).Add(customer);
            }
        }

        /// <summary>
        /// e.ItemCount is the number of items the data source requests in this fetch.
        /// </summary>
        private void DataFetchRequestedEvent(DataFetchRequestedEventArgs e)
        {
            LoadCustomers(e.ItemCount);
        }

        private void Abn_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The as cast yields null when nothing is selected or the item is not an
                // AppointmentModel; reading Abnormalities then throws NullReferenceException,
                // which the catch hands to App.ManageException, as it does an InvalidCastException
                // from a BindingContext of another type.
                AppointmentModel = this.Abnormalities.SelectedItem as NortaTro.Models.AppointmentModel;
                ((SchedulerViewModel)BindingContext).GotAbno(AppointmentModel.Abnormalities);
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }

        private void Mas_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Same pattern as Abn_Tapped, reading the Measurements list's selection and
                // passing its Measurements to GotMas; a null selection likewise ends in
                // App.ManageException.
                AppointmentModel = this.Measurements.SelectedItem as NortaTro.Models.AppointmentModel;
                ((SchedulerViewModel)BindingContext).GotMas(AppointmentModel.Measurements );
            }
            catch (Exception ex)
            {
                App.ManageException(ex);
            }
        }
	}
}
