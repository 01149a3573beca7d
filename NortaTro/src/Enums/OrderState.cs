namespace NortaTro.Enums
{
    /// <summary>
    /// Server state of an order and of a document made for it.
    /// </summary>
    public enum OrderState
    {
        ToDo = 0,
        Completed = 1,
        Local_edit = 2,
        Canceled = 3
    }
}
