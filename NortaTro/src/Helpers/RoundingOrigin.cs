namespace NortaTro.Helpers
{
    /// <summary>
    /// Which wage time a rounding applies to.
    /// </summary>
    public enum RoundingOrigin
    {
        FromWageTypeSettings,
        TimeFrom,
        TimeTo
    }
}
