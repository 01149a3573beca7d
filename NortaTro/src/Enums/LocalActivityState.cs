namespace NortaTro.Enums
{
    /// <summary>
    /// Whether the activity or mail state of a document is current or has to be sent again.
    /// </summary>
    public enum LocalActivityState
    {
        UpToDate,
        Expired
    }
}
