/*
 * Creates, drops and empties SQLite tables for model classes found by reflection, and erases the
 * separate local database. GetSqlModel picks the classes that AttributeHelper marks for creation
 * on install, and GetLicenseModel picks those marked for deletion on asset list clean-up. Each
 * bulk SQLite call returns the types it could not handle. ManageCreationError or ManageDropError
 * logs each of those types and turns it into an InvalidOperationException in a shared list. The
 * list is raised as one AggregateException once the batch has finished, so the caller sees every
 * failing table at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TraceApp.DAL;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Business
{
    public class InitializationService : IInitializationService
    {
        protected readonly ISQLiteService _sqlLiteService;

        protected readonly ILoggerService _loggerService;

        private Business.Services.ILocalDataBase _localDataBase;

        public InitializationService(ISQLiteService sqlLiteService, Services.ILocalDataBase localDataBase, ILoggerService loggerService)
        {
            // All three dependencies are required, so a missing registration fails at construction
            // rather than on the first table operation.
            _localDataBase = localDataBase ?? throw new ArgumentNullException(nameof(localDataBase));
            _sqlLiteService = sqlLiteService ?? throw new ArgumentNullException(nameof(sqlLiteService));
            _loggerService = loggerService ?? throw new ArgumentNullException(nameof(loggerService));
        }

        public async Task CreateAllTable()
        {
            // Failures are gathered here instead of being thrown one by one, so a single bad type
            // still lets the error for every other type be recorded.
            IList<System.Exception> exceptionList = new List<System.Exception>();
            try
            {
                IEnumerable<Type> types = GetSqlModel();

                ManageCreationError(await _sqlLiteService.CreateTablesAsync(types), exceptionList);

                if (exceptionList.Any())
                {
                    throw new AggregateException(exceptionList);
                }
            }
            catch (Exception e)
            {
                // Logs whatever escaped the try block before rethrowing, including the
                // AggregateException built just above, so callers still receive the failure.
                _loggerService?.TraceException(e);
                throw e;
            }
        }

        /// <summary>
        /// The local database is erased before the SQLite tables are dropped; if EraseDatabase
        /// throws, the SQLite drop never runs.
        /// </summary>
        public async Task DeleteAllTable()
        {
            await DeleteAllLitedbTables();
            await DeleteAllSqlliteTables();
        }

        private async Task DeleteAllLitedbTables()
        {
            await _localDataBase.EraseDatabase();
        }

        private async Task DeleteAllSqlliteTables()
        {
            // Uses the same install-time model list as CreateAllTable, so the tables this drops
            // are the ones that call creates.
            IList<System.Exception> exceptionList = new List<System.Exception>();
            IEnumerable<Type> types = GetSqlModel();

            ManageDropError(await _sqlLiteService.DropTableAsync(types), exceptionList);

            if (exceptionList.Any())
            {
                throw new AggregateException(exceptionList);
            }
        }

        /// <summary>
        /// Removes every row but keeps the table definitions. Failed types go through
        /// ManageDropError, so their messages read as drop failures.
        /// </summary>
        public async Task DeleteAllData()
        {
            IList<System.Exception> exceptionList = new List<System.Exception>();
            IEnumerable<Type> types = GetSqlModel();

            ManageDropError(await _sqlLiteService.DeleteAllAsync(types), exceptionList);

            if (exceptionList.Any())
            {
                throw new AggregateException(exceptionList);
            }
        }


        /// <summary>
        /// Drops and then recreates the license-related tables, leaving them present but empty.
        /// Creation is attempted even when some drops failed, and errors from both steps land in
        /// the same list.
        /// </summary>
        public async Task DeleteLicenseData()
        {
            IList<System.Exception> exceptionList = new List<System.Exception>();
            IEnumerable<Type> types = GetLicenseModel();

            try
            {
                ManageDropError(await _sqlLiteService.DropTableAsync(types), exceptionList);
                ManageCreationError(await _sqlLiteService.CreateTablesAsync(types), exceptionList);

                if (exceptionList.Any())
                {
                    throw new AggregateException(exceptionList);
                }
            }
            catch (Exception ex)
            {
                // Only a fixed message is logged here; the exception itself goes to the caller.
                _loggerService.Trace(LoggerLevel.Error, "Unable to DeleteLicenseData");
                throw ex;
            }
        }

        #region private methods

        /// <summary>
        /// Receives the types the SQLite service reported as failed. An empty sequence adds
        /// nothing, which is the success case.
        /// </summary>
        private void ManageCreationError(IEnumerable<Type> typesInError, IList<System.Exception> source)
        {
            if (typesInError.Any())
            {
                foreach (Type type in typesInError)
                {
                    // The message uses the class's short name, so a failing User model is reported
                    // as "User".
                    string tableName = type.Name;

                    _loggerService.TraceError("Unable to Create Table {0}", tableName);
                    source.Add(new InvalidOperationException("Can't create Table " + tableName));
                }
            }
        }

        private void ManageDropError(IEnumerable<Type> typesInError, IList<System.Exception> source)
        {
            if (typesInError.Any())
            {
                foreach (Type type in typesInError)
                {
                    string tableName = type.Name;

                    _loggerService.TraceError("Unable to Drop Table {0}", tableName);
                    source.Add(new InvalidOperationException("Can't Drop Table " + tableName));
                }
            }
        }

        private IEnumerable<Type> GetSqlModel()
        {
            // User only serves to locate the model assembly; any class defined there can qualify
            // if it passes the attribute filter.
            Assembly modelAssembly = typeof(User).GetTypeInfo().Assembly;

            // The query is lazy, so the reflection filter runs again each time the result is
            // enumerated. Each TypeInfo is resolved back to a runtime Type through its
            // assembly-qualified name.
            return modelAssembly.DefinedTypes
                .Where(t => t.IsClass && AttributeHelper.ShouldCreateOnInstall(t))
                .Select(t => System.Type.GetType(t.AssemblyQualifiedName));
        }

        private IEnumerable<Type> GetLicenseModel()
        {
            Assembly modelAssembly = typeof(User).GetTypeInfo().Assembly;

            return modelAssembly.DefinedTypes
                .Where(t => t.IsClass && AttributeHelper.ShouldDeleteOnAssetListCleanUp(t))
                .Select(t => System.Type.GetType(t.AssemblyQualifiedName));
        }

        #endregion
    }
}
