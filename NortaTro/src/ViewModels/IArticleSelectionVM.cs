namespace NortaTro.ViewModels
{
    /// <summary>
    /// Marks a view model that opens the article selection (ArticlesSelectionView) and takes its
    /// committed articles as positions: EditDeliveryNoteViewModel, EditOrderPartialGroupViewModel.
    /// </summary>
    public interface IArticleSelectionVM
    {
    }
}
