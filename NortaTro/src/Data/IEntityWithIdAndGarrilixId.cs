namespace NortaTro.Data
{
    /// <summary>
    /// A local table row with its local id and the id the server gave it.
    /// </summary>
    public interface IEntityWithIdAndGarrilixId
    {
        int Id { get; set; }
        int GarrilixId { get; set; }
    }
}
