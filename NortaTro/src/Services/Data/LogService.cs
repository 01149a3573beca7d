/*
 * Stores diagnostic entries as Log rows and reports errors to a cloud logger. The async overloads
 * insert through IDbService; the synchronous WriteLog overloads insert through the synchronous
 * connection db. Every writer first calls CheckForLoggingEnabled. That method reads flags from
 * Application.Current.Properties and returns false while the database file is missing. Info and
 * Debug entries are filtered further by their own flags. TidyUpLog, GetLogs and DeleteLog prune,
 * read and clear the stored rows. Every writer catches its own exceptions, so logging calls never
 * throw to their callers.
 */
using System;
using SQLite;
using Xamarin.Forms;
using NortaTro.Data.Entities;
using NortaTro.Services.Database;
using NortaTro.Services.Logging;
using NortaTro.Enums;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;

namespace NortaTro.Services.Data
{
    /// <summary>
    /// Service for system logging within the NortaTro
    /// </summary>
    public class LogService
    {

        private IDbService _dbService;
        private ICloudLogService _cloudLogService;
        /// <summary>
        /// Fetches the async connection from _dbService on first read and caches it; the setter
        /// replaces the cached value.
        /// </summary>
        public SQLiteAsyncConnection database
        {
            get
            {
                if (_database == null)
                    _database = _dbService.Database;

                return _database;
            }
            set
            {
                _database = value;
            }
        }
        private SQLiteAsyncConnection _database;
        /// <summary>
        /// Same lazy caching as database, for the synchronous connection used by WriteLog.
        /// </summary>
        public SQLiteConnection db
        {
            get
            {
                if (_db == null)
                    _db = _dbService.Db;

                return _db;
            }
            set
            {
                _db = value;
            }
        }
        private SQLiteConnection _db;

        /// <summary>
        /// Constructor for LogService
        /// </summary>
        /// <param name="dbService"></param> 
        /// <param name="cloudLogService"></param>
        public LogService(IDbService dbService, ICloudLogService cloudLogService)
        {
            _dbService = dbService;
            _cloudLogService = cloudLogService;
        }

        /// <summary>
        /// Write a System log entry into database
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="message"></param>
        /// <param name="logLevel"></param>
        public async Task WriteLogAsync(string exception, string message = "", LogLevel logLevel = LogLevel.Info, TimeSpan? timeSpan = null, 
            [CallerFilePath] string path = "", [CallerMemberName] string methodName = "")
        {
            // Info and Debug entries return early when their own flag is off. Error and any other
            // level is stored whenever master logging is on. Example: logging on, Info off, so an
            // Info call stores nothing and an Error call is stored.
            try
            {
                // path comes from CallerFilePath, so the class name is the caller's source file
                // name.
                string className = GenerateClassname(path);

                //Get enable logging settings
                bool settingEnableLogging = false;
                // The value passed in is not what counts; the method's return value becomes the
                // master flag.
                settingEnableLogging = CheckForLoggingEnabled(settingEnableLogging, out bool settingEnableLoggingInfo, out bool settingEnableLoggingDebug);

                if (settingEnableLogging)
                {
                    if (logLevel == LogLevel.Info && !settingEnableLoggingInfo)
                        return;

                    if (logLevel == LogLevel.Debug && !settingEnableLoggingDebug)
                        return;

                    Log log = new Log()
                    {
                        Level = logLevel.ToString(),
                        Logged = System.DateTime.Now,
                        Message = message,
                        Exception = exception,
                        StaffName = App.staffName,
                        GarrilixStaffId = App.garrilixStaffId,
                        ClassName = className,
                        MethodeName = methodName,
                        Duration = timeSpan
                    };

                    await _dbService.InsertDbEntry(log);
                }

                // Errors reach the cloud logger even when local logging is off. There is no
                // exception object here, so a new empty Exception is sent and the text travels in
                // the Exception property.
                if (logLevel == LogLevel.Error)
                {
                    Dictionary<string, string> properties = new Dictionary<string, string> {
                        { "Exception", exception }
                    };

                    _cloudLogService.LogError(new System.Exception(), className, methodName, properties);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Always stored at Error level when logging is on, with no Info or Debug filter. Message
        /// joins the outer message, the inner exception's full text and the inner message with
        /// newlines.
        /// </summary>
        public async Task WriteLogAsync(Exception ex,
            [CallerFilePath] string path = "", [CallerMemberName] string methodName = "")
        {
            try
            {
                string className = GenerateClassname(path);

                //Get enable logging settings
                bool settingEnableLogging = false;
                settingEnableLogging = CheckForLoggingEnabled(settingEnableLogging, out bool settingEnableLoggingInfo, out bool settingEnableLoggingDebug);

                if (settingEnableLogging)
                {
                    Log log = new Log()
                    {
                        Level = LogLevel.Error.ToString(),
                        Logged = System.DateTime.Now,
                        Message = ex?.Message + "\n" + ex?.InnerException?.ToString() + "\n" + ex?.InnerException?.Message,
                        Exception = ex.ToString(),
                        StaffName = App.staffName,
                        GarrilixStaffId = App.garrilixStaffId,
                        ClassName = className,
                        MethodeName = methodName
                    };

                    await _dbService.InsertDbEntry(log);
                }

                // Sent to the cloud logger with the caller's class and method, whether or not
                // local logging is on.
                _cloudLogService.LogError(ex, className, methodName, null);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Write a System log entry into database
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="message"></param>
        /// <param name="logLevel"></param>
        public void WriteLog(string exception, string message, LogLevel logLevel, [CallerFilePath] string path = "", [CallerMemberName] string methodName = "")
        {
            // Filters the same way as the async string overload, but inserts synchronously. Its
            // cloud report goes out only when local logging is on and is tagged
            // LogService/WriteLog, not with the caller's names.
            try
            {
                string className = GenerateClassname(path);

                //Get enable logging settings
                bool settingEnableLogging = false;
                settingEnableLogging = CheckForLoggingEnabled(settingEnableLogging, out bool settingEnableLoggingInfo, out bool settingEnableLoggingDebug);

                if (settingEnableLogging)
                {
                    if (logLevel == LogLevel.Info && !settingEnableLoggingInfo)
                        return;

                    if (logLevel == LogLevel.Debug && !settingEnableLoggingDebug)
                        return;


                    Log log = new Log()
                    {
                        Level = logLevel.ToString(),
                        Logged = System.DateTime.Now,
                        Message = message,
                        Exception = exception,
                        StaffName = App.staffName,
                        GarrilixStaffId = App.garrilixStaffId,
                        ClassName = className,
                        MethodeName = methodName
                    };

                    // Inserts straight through the synchronous connection, not through the
                    // _dbService helpers.
                    db.Insert(log);

                    if (logLevel == LogLevel.Error)
                    {
                        Dictionary<string, string> properties = new Dictionary<string, string> {
                            { "Exception", exception }
                        };
                        _cloudLogService.LogError(new System.Exception(), "LogService", "WriteLog", properties);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Synchronous Exception overload, also called from CheckForLoggingEnabled's catch. The
        /// stored row keeps the caller's class and method, while the cloud report carries fixed
        /// names.
        /// </summary>
        public void WriteLog(Exception ex, [CallerFilePath] string path = "", [CallerMemberName] string methodName = "")
        {
            try
            {
                string className = GenerateClassname(path);

                //Get enable logging settings
                bool settingEnableLogging = false;
                settingEnableLogging = CheckForLoggingEnabled(settingEnableLogging, out bool settingEnableLoggingInfo, out bool settingEnableLoggingDebug);

                if (settingEnableLogging)
                {

                    Log log = new Log()
                    {
                        Level = LogLevel.Error.ToString(),
                        Logged = System.DateTime.Now,
                        Message = ex?.Message + "\n" + ex?.InnerException?.ToString() + "\n" + ex?.InnerException?.Message,
                        Exception = ex.ToString(),
                        StaffName = App.staffName,
                        GarrilixStaffId = App.garrilixStaffId,
                        ClassName = className,
                        MethodeName = methodName
                    };

                    db.Insert(log);
                }

                // Reported to the cloud logger even when local logging is off.
                _cloudLogService.LogError(ex, "LogService", "WriteLog", null);
            }
            catch (Exception)
            {
            }



        }

        /// <summary>
        /// Deletes rows logged before a cutoff at midnight. If today is day D, the default cutoff
        /// is D-7 00:00, so a row from D-8 23:59 goes and one from D-7 00:00 stays. clearAll moves
        /// the cutoff to D+1 00:00, which removes today's rows too.
        /// </summary>
        public async Task TidyUpLog(bool clearAll = false)
        {
            
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            DateTime startTime = DateTime.Now;
            int logsToDeleteCount = 0;
            try
            {
                DateTime today = DateTime.Today;
                DateTime lastDate;
                if (clearAll)
                    lastDate = today.AddDays(+1);
                else
                    lastDate = today.AddDays(-7);

                //clear Logs (logs older than lastDate)
                List<Log> logsToDelete = await _dbService.AttemptAndRetry(() => database.Table<Log>().Where(i => (i.Logged < lastDate)).ToListAsync());
                // Kept outside the loop so the finally block can report the count even if deleting
                // fails partway.
                logsToDeleteCount = logsToDelete?.Count ?? 0;

                TimeSpan ts = stopwatch.Elapsed;
                string elapsedTime = String.Format("{0:00}:{1:00}:{2:00}.{3:00}",
                    ts.Hours, ts.Minutes, ts.Seconds,
                    ts.Milliseconds / 10);

                //Delete from Log
                foreach (Log log in logsToDelete)
                {
                    // Rows are deleted one at a time.
                    await _dbService.DeleteDbEntry(log);
                }

            }
            catch (Exception ex)
            {
                // Rows deleted before the failure stay deleted.
                await WriteLogAsync(ex);
            }
            finally
            {
                // Always writes a Debug entry with the count and the elapsed time as Duration. It
                // is stored only when debug logging is on, and it is written after the deletions,
                // so it survives the cleanup.
                await WriteLogAsync("Duration", String.Format("{0}: {1}", nameof(logsToDeleteCount), logsToDeleteCount), LogLevel.Debug, new TimeSpan?(DateTime.Now - startTime));

                TimeSpan ts = stopwatch.Elapsed;
                string elapsedTime = String.Format("{0:00}:{1:00}:{2:00}.{3:00}",
                    ts.Hours, ts.Minutes, ts.Seconds,
                    ts.Milliseconds / 10);

                stopwatch.Stop();
            }

        }

        /// <summary>
        /// Returns rows newest first; null signals a failure, unlike an empty list.
        /// </summary>
        public async Task<List<Log>> GetLogs()
        {
            try
            {
                var result = await _dbService.AttemptAndRetry(() => database.Table<Log>().OrderByDescending(c => c.Logged).ToListAsync());
                return result;
            }
            catch (Exception ex)
            {
                await WriteLogAsync(ex);
                return null;
            }
        }

        /// <summary>
        /// Removes every Log row in one call, without the AttemptAndRetry wrapper used by the other
        /// queries.
        /// </summary>
        public async Task DeleteLog()
        {
            try
            {
                await database.DeleteAllAsync<Log>();
            }
            catch (Exception ex)
            {
                await WriteLogAsync(ex);
            }
        }


        /// <summary>
        /// Returns the master flag and sets the Info and Debug flags through the out parameters;
        /// all three default to false. Values must be strings that bool.TryParse accepts,
        /// case-insensitively. Example: enable_Logging "true" with enable_LoggingInfo missing
        /// returns true with Info off.
        /// </summary>
        private bool CheckForLoggingEnabled(bool settingEnableLogging, out bool settingEnableLoggingInfo, out bool settingEnableLoggingDebug)
        {
            settingEnableLoggingDebug = false;
            settingEnableLoggingInfo = false;
            try
            {
                // Returns false without reading any property while the database file at App.DbPath
                // does not exist.
                if(!File.Exists(App.DbPath))
                {
                    return false;
                }

                // A missing key leaves that setting off.
                Application.Current.Properties.TryGetValue("enable_Logging", out object enableLogging);
                Application.Current.Properties.TryGetValue("enable_LoggingInfo", out object enableLoggingInfo);
                Application.Current.Properties.TryGetValue("enable_LoggingDebug", out object enableLoggingDebug);
                bool.TryParse(enableLogging as string, out settingEnableLogging);
                bool.TryParse(enableLoggingInfo as string, out settingEnableLoggingInfo);
                bool.TryParse(enableLoggingDebug as string, out settingEnableLoggingDebug);

                return settingEnableLogging;
            }
            catch (Exception ex)
            {
                WriteLog(ex);

                return false;
            }            
        }

        /// <summary>
        /// Lazily matches the shortest run of spaces, word characters and hyphens that comes right
        /// before ".cs". Example: ".../Data/LogService.cs" gives "LogService". For
        /// "MainPage.xaml.cs" the first match is "xaml", so a second pattern picks "MainPage". With
        /// no match the result is an empty string.
        /// </summary>
        public static string GenerateClassname(string path)
        {
            Regex regex = new Regex("[ \\w-]+?(?=\\.cs)");
            string className = regex.Match(path).Value;
            // fix for .xaml.cs files
            if (className.Equals("xaml"))
            {
                regex = new Regex("[ \\w-]+?(?=\\.xaml.cs)");
                className = regex.Match(path).Value;
            }

            return className;
        }
    }
}
