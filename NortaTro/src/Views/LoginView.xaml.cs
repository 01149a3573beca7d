/*
 * Login page code-behind that binds a view model from the locator and forwards back-button presses
 * and, while visible, "KeyboardListener" message strings to it.
 */
using NortaTro.Services.KeyboardListener;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginView : ContentPage {
		LoginViewModel viewModel;
		public LoginView() {
			InitializeComponent();
			BindingContext = viewModel = ViewModelLocator.Resolve<LoginViewModel>();

			viewModel.RestrictOrientation();
		}

		protected override bool OnBackButtonPressed() {
			// A true result consumes the back press and stops the default navigation.
			return viewModel.CloseDetailViews();
		}

		protected override void OnAppearing() {
			MessagingCenter.Subscribe<IKeyboardListener, string>(this, "KeyboardListener", (sender, args) => {
				viewModel.OnKeyDown(args);
			});
		}

		protected override void OnDisappearing() {
			// Pairs with the OnAppearing subscription, so key strings reach OnKeyDown only while
			// the page shows.
			MessagingCenter.Unsubscribe<IKeyboardListener, string>(this, "KeyboardListener");
			viewModel.ConnectionWarningIsVisible = false;
		}
	}
}
