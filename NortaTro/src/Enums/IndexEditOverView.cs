namespace NortaTro.Enums
{
    /// <summary>
    /// Navigation parameter of the delivery note editor: what it was opened for.
    /// </summary>
    public enum IndexEditOverView
    {
        showEditingScreen = 0,
        addFromArticlesSelection = 1
    }
}
