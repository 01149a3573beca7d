/*
 * Shows order members in a list view; one constructor binds a supplied collection, the other only
 * builds the layout without assigning items.
 */
using NortaTro.Models;
using NortaTro.ViewModels;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderMembersView : ContentView
	{
		public OrderMembersView (ObservableCollection<NortaTro.Models.MemberModel> orderMembers)
		{
			InitializeComponent ();
			// Binding the observable collection itself lets the list follow later additions and
			// removals made to it.
			listView.ItemsSource = orderMembers;
		}

		public OrderMembersView()
		{
			InitializeComponent();
		}
	}
}
