/*
 * Builds the settings page in code as a scrolling vertical stack of labels, buttons and switches,
 * each bound by path to properties of the page's binding context, then logs how long construction
 * took.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentPage
    {
        System.Diagnostics.Stopwatch _PageLoadStopWatch;

        public SettingsView()
        {
            _PageLoadStopWatch = System.Diagnostics.Stopwatch.StartNew();
            InitializeComponent();
            // Stopped before logging, so the time covers only building the controls.
            _PageLoadStopWatch.Stop();
            Xamarin.Forms.Device.InvokeOnMainThreadAsync(() =>
            {
                // The elapsed time is written in milliseconds with one decimal place.
                Services.MobileLoggerApiService.SendLogEntry(Data.Persistency.MobileLoggerEventTypes.EventType.Trace, "CreateSettingsView", $"Completed view initialization - {_PageLoadStopWatch.Elapsed.TotalMilliseconds:0.0} ms");
            });
        }

        private void InitializeComponent()
        {
            var serialNumberLabel = new Label();
            serialNumberLabel.SetBinding(Label.TextProperty, "SerialNumber");

            var licenseNameLabel = new Label();
            licenseNameLabel.SetBinding(Label.TextProperty, "LicenseName");

            var serverDbVersionLabel = new Label();
            serverDbVersionLabel.SetBinding(Label.TextProperty, "ServerDbVersion");

            var versionLabel = new Label();
            versionLabel.SetBinding(Label.TextProperty, "VersionString");

            var selectedTeamLabel = new Label();
            selectedTeamLabel.SetBinding(Label.TextProperty, "SelectedTeam.Name");

            var teamSelectionButton = new Button { Text = "Select team" };
            teamSelectionButton.SetBinding(VisualElement.IsVisibleProperty, "TeamSettingIsVisible");
            teamSelectionButton.SetBinding(Button.CommandProperty, "TeamSelectionButtonClicked");

            var teamLayout = new StackLayout
            {
                Children = { selectedTeamLabel, teamSelectionButton }
            };
            teamLayout.SetBinding(VisualElement.IsVisibleProperty, "TeamSettingIsVisible");

            var editTempTeamButton = new Button { Text = "Edit temporary team" };
            editTempTeamButton.SetBinding(Button.CommandParameterProperty, "TempTeam");
            editTempTeamButton.SetBinding(Button.CommandProperty, "EditTempTeamButtonClicked");

            var customTextBlocksCountLabel = new Label();
            customTextBlocksCountLabel.SetBinding(Label.TextProperty, "CustomTextBlocks.Count");

            var showTextBlocksButton = new Button { Text = "Text blocks" };
            showTextBlocksButton.SetBinding(Button.CommandProperty, "ShowTextBlocksButtonClicked");
            showTextBlocksButton.SetBinding(VisualElement.IsEnabledProperty, "ShowTextBlocksViewButtonIsEnabled");

            var installationPathLabel = new Label();
            installationPathLabel.SetBinding(Label.TextProperty, "InstallationPath");

            var staffLoginNameLabel = new Label();
            staffLoginNameLabel.SetBinding(Label.TextProperty, "StaffLoginName");

            var changePasswordButton = new Button { Text = "Change password" };
            changePasswordButton.SetBinding(Button.CommandProperty, "ChangePasswordButtonClicked");

            changePasswordView = new ChangePasswordView();

            var photoCompressionLabel = new Label();
            photoCompressionLabel.SetBinding(Label.TextProperty, "PhotoCompressionPct");

            var modifyPhotoCompressionButton = new Button { Text = "Photo compression" };
            modifyPhotoCompressionButton.SetBinding(Button.CommandProperty, "ModifyPhotoCompressionCommand");

            var licenseDocumentationLayout = new StackLayout
            {
                Children = { photoCompressionLabel, modifyPhotoCompressionButton }
            };
            licenseDocumentationLayout.SetBinding(VisualElement.IsVisibleProperty, "LicenseDocumentation");

            var openDbPathButton = new Button { Text = "Open database path" };
            openDbPathButton.SetBinding(Button.CommandProperty, "OpenDBPathCommand");

            var systemInfoLabel = new Label();
            systemInfoLabel.SetBinding(Label.TextProperty, "SystemInfoString");

            var saveDatabaseButton = new Button { Text = "Save database" };
            saveDatabaseButton.SetBinding(Button.CommandProperty, "SaveDatabaseClicked");

            var transferDatabaseButton = new Button { Text = "Transfer database" };
            transferDatabaseButton.SetBinding(Button.CommandProperty, "TransferDatabaseClicked");
            transferDatabaseButton.SetBinding(VisualElement.IsEnabledProperty, "TransferDbButtonIsEnabled");

            var transferBusyIndicator = new ActivityIndicator();
            transferBusyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "TransferIsBusy");
            transferBusyIndicator.SetBinding(VisualElement.IsVisibleProperty, "TransferIsBusy");

            var showDbDataButton = new Button { Text = "Show database data" };
            showDbDataButton.SetBinding(Button.CommandProperty, "ShowDbDataButtonClicked");

            var removeDuplicateIdButton = new Button { Text = "Remove duplicate ids" };
            removeDuplicateIdButton.SetBinding(Button.CommandProperty, "RemoveDuplicateGarrilixIdFromDbClicked");

            var showLogButton = new Button { Text = "Show log" };
            showLogButton.SetBinding(Button.CommandProperty, "ShowLogButtonClicked");

            var enableLoggingSwitch = new Switch();
            enableLoggingSwitch.SetBinding(Switch.IsToggledProperty, "EnableLogging");

            var enableLoggingInfoSwitch = new Switch();
            enableLoggingInfoSwitch.SetBinding(VisualElement.IsEnabledProperty, "EnableLogging");
            enableLoggingInfoSwitch.SetBinding(Switch.IsToggledProperty, "EnableLoggingInfo");

            var enableLoggingDebugSwitch = new Switch();
            enableLoggingDebugSwitch.SetBinding(VisualElement.IsEnabledProperty, "EnableLogging");
            enableLoggingDebugSwitch.SetBinding(Switch.IsToggledProperty, "EnableLoggingDebug");

            var showCommandEntryButton = new Button { Text = "Command entry" };
            showCommandEntryButton.SetBinding(Button.CommandProperty, "ShowCommandEntryButtonClicked");

            var databaseDataLabel = new Label();
            databaseDataLabel.SetBinding(Label.TextProperty, "DatabaseData");

            var baseUrlLabel = new Label();
            baseUrlLabel.SetBinding(Label.TextProperty, "BaseUrl");

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        serialNumberLabel,
                        licenseNameLabel,
                        serverDbVersionLabel,
                        versionLabel,
                        teamLayout,
                        editTempTeamButton,
                        customTextBlocksCountLabel,
                        showTextBlocksButton,
                        installationPathLabel,
                        staffLoginNameLabel,
                        changePasswordButton,
                        changePasswordView,
                        licenseDocumentationLayout,
                        openDbPathButton,
                        systemInfoLabel,
                        saveDatabaseButton,
                        transferDatabaseButton,
                        transferBusyIndicator,
                        showDbDataButton,
                        removeDuplicateIdButton,
                        showLogButton,
                        enableLoggingSwitch,
                        enableLoggingInfoSwitch,
                        enableLoggingDebugSwitch,
                        showCommandEntryButton,
                        databaseDataLabel,
                        baseUrlLabel
                    }
                }
            };
        }
    }
}
