/*
 * Registers a data service for document header groups with the shared log and database services,
 * adding nothing beyond its base class.
 */
using NortaTro.Data.Entities;
using NortaTro.Services.Database;

namespace NortaTro.Services.Data
{
    public class DocumentHeaderGroupDataService : BaseDataService
    {
        public DocumentHeaderGroupDataService(LogService logService, IDbService dbService) : base(logService, dbService)
        { }
    }
}
