/*
 * Abstract base for the data services. It holds the log and database services handed in by derived
 * constructors, reads the client and staff ids from App on every access, and exposes the async and
 * synchronous SQLite connections of the database service.
 */
using NortaTro.Services.Database;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SQLite;

namespace NortaTro.Services.Data
{
	public abstract class BaseDataService
	{
		internal IDbService _dbService;
		internal LogService _logService;

		internal int _clientId
		{
			get => App.clientId;
		}

		internal int _garrilixStaffId
		{
			get => App.garrilixStaffId;
		}

		/// <summary>
		/// Both connections are read through _dbService on each use, so the parameterless
		/// constructor leaves them unusable until _dbService is set.
		/// </summary>
		public SQLiteAsyncConnection database => _dbService.Database;
		public SQLiteConnection db => _dbService.Db;

		public BaseDataService()
		{

		}

		public BaseDataService(LogService logService, IDbService dbService) : this()
		{
			_logService = logService;
			_dbService = dbService;
		}		

		/// <summary>
		/// The calling file's path and method name, for log entries.
		/// </summary>
		protected string GetCurrentClassFilePath([System.Runtime.CompilerServices.CallerFilePath] string path = "") => path;
		protected string GetCurrentMethod([System.Runtime.CompilerServices.CallerMemberName] string methodName = "") => methodName;
	}
}
