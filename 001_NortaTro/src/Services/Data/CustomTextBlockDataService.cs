using NortaTro.Services.Database;

namespace NortaTro.Services.Data
{
    /// <summary>
    /// The staff member's own text blocks (CustomTextBlock) for booking texts. The booking screen
    /// (WagesViewModel) takes it through its constructor; no member of it is called in the tree
    /// yet, and the text blocks are saved and restored with the staff local settings
    /// (StaffLocalSettingDataService).
    /// </summary>
    public class CustomTextBlockDataService : BaseDataService
    {
        public CustomTextBlockDataService(LogService logService, IDbService dbService) : base(logService, dbService)
        {
        }
    }
}
