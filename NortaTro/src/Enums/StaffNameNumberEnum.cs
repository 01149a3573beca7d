namespace NortaTro.Enums
{
    /// <summary>
    /// Which part of a staff member a converter shows.
    /// </summary>
    public enum StaffNameNumberEnum
    {
        Name,
        Number
    }
}
