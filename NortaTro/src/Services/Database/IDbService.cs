/*
 * Declares access to the local SQLite database for the data services, which pass each query as a
 * delegate to AttemptAndRetry with 10 retries and store, change or remove rows through
 * InsertDbEntry, UpdateDbEntry and DeleteDbEntry.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NortaTro.Data;
using NortaTro.Data.Entities;
using SQLite;

namespace NortaTro.Services.Database
{
    /// <summary>
    /// The local SQLite database of the logged-in staff member.
    /// </summary>
    public interface IDbService
    {
        SQLiteAsyncConnection Database { get; }
        SQLiteConnection Db { get; }

        /// <summary>
        /// The query is passed as a function rather than a started task, so it can be run again.
        /// </summary>
        Task<T> AttemptAndRetry<T>(Func<Task<T>> action, int numRetries = 10);
        Task InitializeDatabase(string dbPath);
        string GetDbPath(int clientId, string staffLoginName);
        Task<T> InsertDbEntry<T>(T obj);
        Task UpdateDbEntry(object obj);
        Task DeleteDbEntry<T>(T obj);
        Task<List<T>> GetDbTable<T>() where T : new();
        void ExecuteNonQuery(string command);
        Task<T> GetItemByLocalIdAsync<T>(int id) where T : IEntityWithIdAndGarrilixId, new();
        Task<T> GetItemByGarrilixIdAsync<T>(int garrilixId) where T : IEntityWithIdAndGarrilixId, new();
        /// <summary>
        /// Synchronous counterpart of GetItemByGarrilixIdAsync.
        /// </summary>
        T GetItemByGarrilixId<T>(int garrilixId) where T : IEntityWithIdAndGarrilixId, new();
        Task<List<Docu>> GetDocusByGarrilixIdAsync(int garrilixId);
    }
}
