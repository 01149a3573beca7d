using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NortaTro.Data;
using NortaTro.Data.Entities;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Services.Database;
using Microsoft.Data.Sqlite;
using Polly;
using Polly.Retry;
using SQLite;

namespace NortaTro.Services.Database
{
    public class DbService : IDbService
    {
        #region Properties

        private SQLiteAsyncConnection _database;

        public SQLiteAsyncConnection Database
        {
            get
            {
                // A connection whose DatabasePath is empty counts as unusable and is replaced, so
                // clearing the field or ResetDbConnection makes the next read reopen at
                // App.DbPath.
                if (_database == null || string.IsNullOrEmpty(_database.DatabasePath))
                {
                    _database = GetNewAsyncDbConn(App.DbPath);
                }

                return _database;
            }
            set => _database = value;
        }


        private SQLiteConnection _db;

        public SQLiteConnection Db
        {
            get
            {
                // Same lazy reopen as Database: a null or pathless connection is rebuilt at
                // App.DbPath on the next read.
                if (_db == null || string.IsNullOrEmpty(_db.DatabasePath))
                {
                    _db = GetNewDbConn(App.DbPath);
                }

                return _db;
            }
            set => _db = value;
        }

        #endregion

        #region Ctor
        public DbService()
        {

        }

       
        #endregion


        #region Common functions

        public SQLiteAsyncConnection GetNewAsyncDbConn(string dbPath)
        {
            // SharedCache lets this connection and the synchronous Db share one cache on the same
            // file; the final true stores DateTime values as ticks, so both connections must use
            // the same setting to read each other's dates.
            return new SQLiteAsyncConnection(dbPath, (SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache), true);
        }

        public SQLiteConnection GetNewDbConn(string dbPath)
        {
            return new SQLiteConnection(dbPath, (SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache), true);
        }

        /// <summary>
        /// Retries only on SQLiteException, waiting 2^n milliseconds before retry n: with the
        /// default 10 that is 2, 4, ... 1024 ms, about 2 seconds in total. Any other exception, or
        /// the last failure, goes to the caller.
        /// </summary>
        public async Task<T> AttemptAndRetry<T>(Func<Task<T>> action, int numRetries = 10)
        {
            return await Policy
                .Handle<SQLiteException>()
                .WaitAndRetryAsync(numRetries, pow => TimeSpan.FromMilliseconds(Math.Pow(2, pow)))
                .ExecuteAsync(action);
        }

        /// <summary>
        /// Initializes an instance of the database async connection.
        /// Creates the tables if they don't exist
        /// </summary>
        public async Task InitializeDatabase(string dbPath)
        {
            // This must run first: it points App.DbPath and both connections at the new file
            // before any table is created.
            SetDatabasePath(dbPath);

            // CreateTableAsync creates missing tables and adds missing columns to existing ones,
            // so running this on every start is allowed.
            await Database.CreateTableAsync<ScheduleTask>();
            await Database.CreateTableAsync<Client>();
            await Database.CreateTableAsync<Setting>();
            await Database.CreateTableAsync<Staff>();
            await Database.CreateTableAsync<StaffType>();
            await Database.CreateTableAsync<Article>();
            await Database.CreateTableAsync<ArticleGroup>();
            await Database.CreateTableAsync<ArticleGroupAssign>();
            await Database.CreateTableAsync<Country>();
            await Database.CreateTableAsync<DeliveryNote>();
            await Database.CreateTableAsync<DeliveryNotePos>();
            await Database.CreateTableAsync<ProofOfPerformance>();
            await Database.CreateTableAsync<ProofOfPerformancePos>();
            await Database.CreateTableAsync<Order>();
            await Database.CreateTableAsync<OrderPos>();
            await Database.CreateTableAsync<Team>();
            await Database.CreateTableAsync<TeamAssign>();
            await Database.CreateTableAsync<Wage>();
            await Database.CreateTableAsync<WageGroup>();
            await Database.CreateTableAsync<WageType>();
            await Database.CreateTableAsync<WageAccountType>();
            await Database.CreateTableAsync<MobileSettingProfile>();
            await Database.CreateTableAsync<MobileSettingProfileSetting>();
            await Database.CreateTableAsync<SysMobileSetting>();
            await Database.CreateTableAsync<WageAccountType>();
            await Database.CreateTableAsync<AccessToken>();
            await Database.CreateTableAsync<TransferStack>();
            await Database.CreateTableAsync<TransferStackHistory>();
            await Database.CreateTableAsync<Appointment>();
            await Database.CreateTableAsync<AppointmentImportant>();
            await Database.CreateTableAsync<AppointmentResource>();
            await Database.CreateTableAsync<AppointmentStaffAssign>();
            await Database.CreateTableAsync<AppointmentState>();
            await Database.CreateTableAsync<AppointmentType>();
            await Database.CreateTableAsync<StaffDay>();
            await Database.CreateTableAsync<StaffMonth>();
            await Database.CreateTableAsync<StaffWageAccount>();
            await Database.CreateTableAsync<RecentOrder>();
            await Database.CreateTableAsync<Address>();
            await Database.CreateTableAsync<ComType>();
            await Database.CreateTableAsync<AddressComObject>();
            await Database.CreateTableAsync<SysComType>();
            await Database.CreateTableAsync<Symbol>();
            await Database.CreateTableAsync<Checklist>();
            await Database.CreateTableAsync<ChecklistField>();
            await Database.CreateTableAsync<ProofOfPerformanceChecklistAssign>();
            await Database.CreateTableAsync<ProofOfPerformanceDocuAssign>();
            await Database.CreateTableAsync<Icon>();
            await Database.CreateTableAsync<Log>();
            await Database.CreateTableAsync<Activity>();
            await Database.CreateTableAsync<ActivityType>();
            await Database.CreateTableAsync<StaffLicense>();
            await Database.CreateTableAsync<OrderPartialGroup>();
            await Database.CreateTableAsync<OrderPartialGroupPosition>();
            await Database.CreateTableAsync<TimeModel>();
            await Database.CreateTableAsync<StaffLocation>();
            await Database.CreateTableAsync<StaffLocalSetting>();
            await Database.CreateTableAsync<Email>();
            await Database.CreateTableAsync<TextBlockGroup>();
            await Database.CreateTableAsync<DocuTypeTextBlockGroupAssign>();
            await Database.CreateTableAsync<TextBlock>();
            await Database.CreateTableAsync<Docu>();
            await Database.CreateTableAsync<DocuType>();
            await Database.CreateTableAsync<MemberType>();
            await Database.CreateTableAsync<DocuState>();
            await Database.CreateTableAsync<DocuFile>();
            await Database.CreateTableAsync<DocuAddressAssign>();
            await Database.CreateTableAsync<DocuAttribute>();
            await Database.CreateTableAsync<DocuAttributeAssign>();
            await Database.CreateTableAsync<DocumentOrderMemberAssign>();
            await Database.CreateTableAsync<DocuTypeChecklistAssign>();
            await Database.CreateTableAsync<DocuTypeDocumentHeaderGroupAssign>();
            await Database.CreateTableAsync<MajorSetting>();
            await Database.CreateTableAsync<CustomTextBlock>();
            await Database.CreateTableAsync<RecentlyUsedItems>();
            await Database.CreateTableAsync<DocuChecklistAssign>();
            // Closing here leaves a pathless connection behind, so the next Database read opens a
            // fresh one.
            await Database.CloseAsync();
        }

        /// <summary>
        /// Initializes an instance of the database connection and sets the config.
        /// </summary>
        /// <param name="dbPath">Path on device</param>
        public void SetDatabasePath(string dbPath)
        {
            // Set before anything else, because the Database and Db getters fall back to
            // App.DbPath when they reopen.
            App.DbPath = dbPath;

            if (_database != null)
            {
                // Waited for: connections to the same file share one pooled connection, which a
                // close still running would take away from the new one.
                _database.CloseAsync().Wait();
            }
            Database = GetNewAsyncDbConn(dbPath);

            if (_db != null)
            {
                _db.Close();
            }
            Db = GetNewDbConn(dbPath);
        }

        /// <summary>
        /// Insert into database
        /// </summary>
        /// <typeparam name="T">Type of entry to insert</typeparam>
        /// <param name="obj">Object to Insert</param>
        public async Task<T> InsertDbEntry<T>(T obj)
        {
            // Transfer stack entries always get their InDate at insert time, replacing any value
            // the caller set.
            if (obj is TransferStack)
            {
                (obj as TransferStack).InDate = DateTime.Now;
            }

            // The same object is returned, so an auto-increment key that sqlite-net writes back to
            // it is visible to the caller.
            await AttemptAndRetry(() => Database.InsertAsync(obj));

            return obj;
        }

        /// <summary>
        /// Update database
        /// </summary>
        /// <param name="obj">Object to update</param>
        public async Task UpdateDbEntry(object obj)
        {
            await AttemptAndRetry(() => Database.UpdateAsync(obj));
        }

        /// <summary>
        /// Delete object from database
        /// </summary>
        /// <typeparam name="T">Type of object</typeparam>
        /// <param name="obj">Object to delete</param>
        public async Task DeleteDbEntry<T>(T obj)
        {
            await AttemptAndRetry(() => Database.DeleteAsync(obj));
        }

        /// <summary>
        /// Get all items from table
        /// </summary>
        /// <typeparam name="T">Type of object</typeparam>
        /// <returns>List of items</returns>
        public async Task<List<T>> GetDbTable<T>() where T : new()
        {
            return await AttemptAndRetry(() => Database.Table<T>().ToListAsync());
        }

        /// <summary>
        /// Executes an nonquery
        /// NOTE: This Method does not work with the Async connection
        /// </summary>
        /// <param name="command">Command to execute</param>
        public void ExecuteNonQuery(string command)
        {
            Db.Execute(command);
        }

        /// <summary>
        /// Get an item from the db
        /// </summary>
        /// <param name="id">The local id of the item to retrieve</param>
        public async Task<T> GetItemByLocalIdAsync<T>(int id) where T : IEntityWithIdAndGarrilixId, new()
        {
            // Returns default (null for classes) when no row has that Id.
            return await AttemptAndRetry(() => Database.Table<T>().Where(i => i.Id == id).FirstOrDefaultAsync());
        }

        /// <summary>
        /// Get an item from the db
        /// </summary>
        /// <param name="garrilixId">The garrilix id of the item to retrieve</param>
        public async Task<T> GetItemByGarrilixIdAsync<T>(int garrilixId) where T : IEntityWithIdAndGarrilixId, new()
        {
            return await AttemptAndRetry(() => Database.Table<T>().Where(i => i.GarrilixId == garrilixId).FirstOrDefaultAsync());
        }

        /// <summary>
        /// The local docus that belong to the docu with this server id.
        /// </summary>
        public async Task<List<Docu>> GetDocusByGarrilixIdAsync(int garrilixId)
        {
            return await Database.Table<Docu>().Where(i => i.GarrilixParentId == garrilixId).ToListAsync();
        }

        /// <summary>
        /// Get an item from the db
        /// </summary>
        /// <param name="id">The local id of the item to retrieve</param>
        public T GetItemByLocalId<T>(int id) where T : IEntityWithIdAndGarrilixId, new()
        {
            // Synchronous form with no retry; a busy database throws here instead of waiting.
            return Db.Table<T>().Where(i => i.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// Get an item from the db
        /// </summary>
        /// <param name="garrilixId">The garrilix id of the item to retrieve</param>
        public T GetItemByGarrilixId<T>(int garrilixId) where T : IEntityWithIdAndGarrilixId, new()
        {
            return Db.Table<T>().Where(i => i.GarrilixId == garrilixId).FirstOrDefault();
        }

        /// <summary>
        /// One file per staff login and client, e.g. login "anna" with client 3 gives
        /// "anna_3_GarrilixMobilDb.db3" in the app's local folder.
        /// </summary>
        public string GetDbPath(int clientId, string staffLoginName)
        {
            var fileHelper = Xamarin.Forms.DependencyService.Get<IFileHelper>();
            return fileHelper.GetLocalFilePath(staffLoginName + "_" + clientId + "_GarrilixMobilDb.db3");
        }


        public async Task DropDB()
        {
            // Table names are read before the connections close, since the mappings belong to the
            // async connection. Only tables this connection has mapped are dropped.
            var mappings = Database.TableMappings.OrderBy(m => m.TableName);

            // Close connections
            Db.Close();
            await Database.CloseAsync();

            // Drop all tables
            using (var connection = new SqliteConnection("Data Source=" + App.DbPath))
            {
                connection.Open();
                foreach (var mapping in mappings)
                {
                    var dropTableCommand = connection.CreateCommand();
                    dropTableCommand.CommandText = "DROP TABLE IF EXISTS " + mapping.TableName;
                    dropTableCommand.ExecuteNonQuery();
                }
                connection.Close();
            }

            // Re-initialize the connections
            ResetDbConnection();
        }

        /// <summary>
        /// Reset the Database and Db connections
        /// </summary>
        public void ResetDbConnection()
        {
            Database = null;
            Db = null;
        }

        /// <summary>
        /// Deletes all entries from table
        /// </summary>
        /// <param name="tablename"></param>
        public void DeleteFromTable(string tablename)
        {
            // The name is quoted and inner quotes are doubled so it stays one identifier; null
            // becomes an empty name.
            this.ExecuteNonQuery("delete from \"" + (tablename ?? string.Empty).Replace("\"", "\"\"") + "\"");
        }
        #endregion
    }
}
