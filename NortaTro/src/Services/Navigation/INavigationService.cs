/*
 * Declares view-model-first navigation: callers name the target ViewModelBase type, with or
 * without a parameter, or go to the root, or go back with a flag for modal pages.
 */
using System.Threading.Tasks;
using NortaTro.ViewModels;

namespace NortaTro.Services
{
    /// <summary>
    /// View-model first navigation.
    /// </summary>
    public interface INavigationService
    {
        Task InitializeAsync();

        Task NavigateToAsync<TViewModel>() where TViewModel : ViewModelBase;

        Task NavigateToAsync<TViewModel>(object parameter) where TViewModel : ViewModelBase;

        Task NavigateToRootAsync();

        Task GoBackAsync(bool modal = false);
    }
}
