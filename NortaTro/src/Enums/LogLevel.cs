namespace NortaTro.Enums
{
    /// <summary>
    /// Level of a log entry; stored as its name.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Error
    }
}
