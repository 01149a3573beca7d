namespace NortaTro.Enums
{
    /// <summary>
    /// Tab index of the delivery note editor.
    /// </summary>
    public enum EditOrderTabs
    {
        EditPositions = 2
    }
}
