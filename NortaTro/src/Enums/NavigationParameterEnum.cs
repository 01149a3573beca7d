namespace NortaTro.Enums
{
    /// <summary>
    /// Navigation parameter for a view that is returned to.
    /// </summary>
    public enum NavigationParameterEnum
    {
        Back = 1
    }
}
