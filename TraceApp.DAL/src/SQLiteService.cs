/*
 * Stores models in a single SQLite file through one static async connection that every instance
 * shares. The first constructor call opens that connection under a lock, and later instances reuse
 * it. Most methods wrap one sqlite-net or SQLiteNetExtensions call, log any exception, and return
 * a fallback such as false, 0, an empty array, new T() or default instead of throwing. Overloads
 * that take a TransactionObject switch to the synchronous connection that RunInTransactionAsync
 * passes in. This lets ReplaceAsync delete and reinsert rows so that either all of the changes are
 * kept or none are.
 */
using SQLite;
using SQLiteNetExtensionsAsync.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using TraceApp.Model;

namespace TraceApp.DAL
{
	public class SQLiteService : ISQLiteService, IDisposable
	{
		#region attributes & accessors

		/// <summary>
		/// The field is static, so every SQLiteService instance talks to the same database
		/// connection. It is assigned only in the constructor, and only while it is null.
		/// </summary>
		private static SQLiteAsyncConnection _connection = null;
		/// <summary>
		/// Makes the null check and the creation one step, so two instances built at the same time
		/// cannot open two connections.
		/// </summary>
		private static readonly object _connectionLock = new object();
		protected readonly IFileHelper _fileHelperService;
		protected readonly ILoggerService _loggerService;

		#endregion attributes & accessors

		#region construtors and dispose

		/// <summary>
		/// Throws ArgumentNullException for either null dependency before it touches the shared
		/// connection.
		/// </summary>
		public SQLiteService(IFileHelper fileHelperService,
							 ILoggerService loggerService)
		{
			if (fileHelperService == null)
				throw new ArgumentNullException(nameof(fileHelperService));
			if (loggerService == null)
				throw new ArgumentNullException(nameof(loggerService));

			_fileHelperService = fileHelperService;
			_loggerService = loggerService;

			try
			{
				//NOTE: applying Mutex on SQLite object
				lock (_connectionLock)
				{
					if (_connection == null)
					{
						// Not FullMutex: with it sqlite-net skips its own lock, and transactions
						// begun at once on this shared connection throw.
						_connection = new SQLiteAsyncConnection(
							_fileHelperService.GetLocalFilePath("Database.db3"),
							SQLiteOpenFlags.Create |
							SQLiteOpenFlags.ReadWrite,
							true);

						// The lambda captures the logger of the instance that opened the
						// connection, so later instances still trace SQL through that first
						// logger.
						_connection.Tracer = x => _loggerService.Trace(LoggerLevel.INFO, x);
						_connection.Trace = true;

						// While the database is locked, SQLite waits up to 2 minutes before it
						// reports busy.
						TimeSpan timeoutSQLite = TimeSpan.FromMinutes(2);
						// A constructor cannot await, so Wait blocks until the timeout is set; a
						// failure arrives wrapped in an AggregateException.
						_connection.SetBusyTimeoutAsync(timeoutSQLite).Wait();
					}
				}
			}
			catch (Exception e)
			{
				_loggerService.TraceException(e);
				// After logging, the error is rethrown and construction fails; _connection stays
				// null only if the failure came before it was assigned.
				throw e;
			}
		}

		/// <summary>
		/// Closes the static connection that all instances share. Because the method is async void,
		/// the caller cannot wait for the close to finish.
		/// </summary>
		public async void Dispose()
		{
			if (_connection != null)
				await _connection.CloseAsync();
		}

		#endregion construtors and dispose

		#region public Methods

		/// <summary>
		/// Uses the class name as the table name. An empty column list means no such table, and an
		/// error also yields false.
		/// </summary>
		public async Task<bool> TableExists(Type type)
		{
			try
			{
				var values = await _connection.GetTableInfoAsync(type.Name);
				return values.Any();
			}
			catch (Exception E)
			{
				_loggerService.TraceException(E);
				return false;
			}
		}

		public async Task<bool> CreateTableAsync<T>() where T : new()
		{
			try
			{
				await _connection.CreateTableAsync<T>(CreateFlags.None);
				return true;
			}
			catch (Exception E)
			{
				_loggerService.TraceException(E);
				return false;
			}
		}

		/// <summary>
		/// Inserts with insert-or-replace, so a model whose primary key already exists overwrites
		/// that row instead of failing.
		/// </summary>
		public async Task<bool> InsertAsync<T>(T model)
		{
			return await this.InsertAsync(model, null);
		}

		public async Task<bool> InsertAsync<T>(T model, TransactionObject transactionObject)
		{
			try
			{
				if (transactionObject == null)
				{
					await _connection.InsertOrReplaceAsync(model);
				}
				else
				{
					// Inside a transaction the work runs synchronously on the transaction's
					// connection, so the returned task is already complete.
					transactionObject.Sql.InsertOrReplace(model);
				}
				return true;
			}
			catch (Exception E)
			{
				_loggerService.TraceException(E);
				return false;
			}
		}

		public async Task<bool> InsertAsync<T>(IEnumerable<T> models)
		{
			return await this.InsertAsync(models, null);
		}

		/// <summary>
		/// Unlike the single-model overload this is a plain insert, so a duplicate key raises a
		/// SQLiteException and yields false. Only SQLiteException is caught; any other exception
		/// reaches the caller.
		/// </summary>
		public async Task<bool> InsertAsync<T>(IEnumerable<T> models, TransactionObject transactionObject)
		{
			try
			{
				if (transactionObject == null)
				{
					await _connection.InsertAllAsync(models);
				}
				else
				{
					transactionObject.Sql.InsertAll(models);
				}
				return true;
			}
			catch (SQLiteException E)
			{
				_loggerService.TraceException(E);
				// A constraint violation, like any other SQLite error, is logged and yields false.
				return false;
			}
		}

		public async Task<bool> InsertWithChildrenAsync<T>(T model)
		{
			try
			{
				// The true argument makes the save recursive, so related child objects are
				// inserted or replaced too.
				await _connection.InsertOrReplaceWithChildrenAsync(
					model,
					true);
				return true;
			}
			catch (SQLiteException E)
			{
				_loggerService.TraceException(E);
				return false;
			}
		}

		public async Task<bool> InsertOrReplaceAllWithChildrenAsync<T>(IEnumerable<T> model)
		{
			try
			{
				await _connection.InsertOrReplaceAllWithChildrenAsync(
					model,
					true);
				return true;
			}
			catch (SQLiteException E)
			{
				_loggerService.TraceException(E);
				return false;
			}
		}

		/// <summary>
		/// Makes the same call as InsertWithChildrenAsync, so the two methods behave alike.
		/// </summary>
		public async Task<bool> ReplaceWithChildrenAsync<T>(T model)
		{
			try
			{
				await _connection.InsertOrReplaceWithChildrenAsync(model, true);
				return true;
			}
			catch (SQLiteException E)
			{
				_loggerService.TraceException(E);
				return false;
			}
		}

		/// <summary>
		/// sqlite-net runs the callback synchronously inside a transaction. GetResult blocks on the
		/// action so that the commit waits for it. An exception from the action rolls back, and
		/// because it is not caught here it propagates to the caller; true therefore means the
		/// commit succeeded.
		/// </summary>
		public async Task<bool> RunInTransactionAsync(Func<TransactionObject, Task> action)
		{
			await _connection.RunInTransactionAsync(x =>
			{
				action(new TransactionObject(x)).GetAwaiter().GetResult();
			});
			return true;
		}

		/// <summary>
		/// Swaps the whole table in one transaction. Example: a table of 3 rows and 2 models that
		/// insert cleanly ends with those 2 rows. If the insert fails, the throw rolls everything
		/// back, the 3 rows stay, and the method returns false.
		/// </summary>
		public async Task<bool> ReplaceAsync<T>(IEnumerable<T> models)
		{
			try
			{
				return await this.RunInTransactionAsync(async x =>
				{
					x.Sql.Execute("DELETE FROM " + typeof(T).Name);
					// A failed insert throws, so the transaction rolls back and the old rows stay.
					if (!await this.InsertAsync(models, x))
						throw new InvalidOperationException("Insert failed; the transaction is rolled back.");
				});
			}
			catch (Exception e)
			{
				_loggerService.TraceException(e);
				return false;
			}
		}

		/// <summary>
		/// Reads the matching rows, then deletes each one by primary key. These are separate
		/// statements outside any transaction, so a failure partway through keeps the earlier
		/// deletes. No match, or a failed read, gives false.
		/// </summary>
		public async Task<bool> DeleteAsync<T>(Expression<Func<T, bool>> predicate) where T : new()
		{
			try
			{
				var models = await this.GetAsync(predicate);
				if (!models.Any())
					return false;
				foreach (var model in models)
				{
					await _connection.DeleteAsync(model);
				}
				return true;
			}
			catch (Exception E)
			{
				_loggerService.TraceException(E);
				return false;
			}
		}

		public async Task<IEnumerable<T>> GetAllAsync<T>() where T : new()
		{

			try
			{
				// On error an empty array comes back, so a failed read looks the same as an empty
				// table.
				return await _connection.Table<T>().ToListAsync();
			}
			catch (Exception E)
			{
				_loggerService.TraceException(E);

				return new T[0];
			}
		}

		public async Task<IEnumerable<T>> GetAsync<T>(Expression<Func<T, bool>> predicate)
			  where T : new()
		{
			try
			{
				// sqlite-net turns the predicate into a WHERE clause; a predicate it cannot
				// translate throws and so returns an empty array.
				return await _connection.Table<T>().Where(predicate).ToListAsync();
			}
			catch (Exception e)
			{
				_loggerService.TraceException(e);
				return new T[0];
			}
		}

		public async Task<T> GetWithChildrenAsync<T>(Expression<Func<T, bool>> predicate)
			  where T : new()
		{
			try
			{
				// Loads every matching row with its children, recursively, and then keeps the
				// first. No match gives null for reference types, while an error gives a new,
				// empty T.
				return (await _connection.GetAllWithChildrenAsync(predicate, true)).FirstOrDefault();
			}
			catch (Exception e)
			{
				_loggerService.TraceException(e);
				return new T();
			}
		}

		public async Task<IEnumerable<T>> GetAllWithChildrenAsync<T>()
			  where T : new()
		{
			try
			{
				// A null filter means every row of the table.
				return await _connection.GetAllWithChildrenAsync<T>(null);
			}
			catch (Exception e)
			{
				_loggerService.TraceException(e);
				return new T[0];
			}
		}

		public async Task<T> GetFirstWithChildrenAsync<T>()
			  where T : new()
		{
			try
			{
				return (await _connection.GetAllWithChildrenAsync<T>(null)).FirstOrDefault();
			}
			catch (Exception e)
			{
				_loggerService.TraceException(e);
				return new T();
			}
		}

		public async Task<bool> UpdateAsync<T>(T Model)
		{
			try
			{
				// Updates by primary key. The affected-row count is ignored, so a model with no
				// stored row still returns true.
				await _connection.UpdateAsync(Model);
				return true;
			}
			catch (Exception E)
			{
				_loggerService.TraceException(E);
				return false;
			}
		}

		public async Task<bool> UpdateWithChildrenAsync<T>(T Model)
		{
			try
			{
				await _connection.UpdateWithChildrenAsync(Model);
				return true;
			}
			catch (Exception E)
			{
				_loggerService.TraceException(E);
				return false;
			}
		}

		public async Task<bool> UpdateAsync<T>(IEnumerable<T> Models)
		{
			try
			{
				await _connection.UpdateAllAsync(Models);
				return true;
			}
			catch (Exception E)
			{
				_loggerService.TraceException(E);
				return false;
			}
		}

		public async Task<bool> DropTableAsync<T>() where T : new()
		{
			try
			{
				await _connection.DropTableAsync<T>();
				return true;
			}
			catch (Exception e)
			{
				_loggerService.TraceException(e);
				return false;
			}
		}

		public async Task<int> DeleteAllAsync<T>()
		{
			try
			{
				// Returns the number of rows deleted from the table named after T, and 0 on error.
				return await _connection.ExecuteAsync("DELETE FROM " + typeof(T).Name);
			}
			catch (Exception e)
			{
				_loggerService.TraceException(e);
				return 0;
			}
		}

		public async Task<IEnumerable<Type>> DeleteAllAsync(IEnumerable<Type> types)
		{
			// A null or empty input returns an empty list without touching the database.
			if (types != null && types.Count() != 0)
			{
				try
				{
					// All deletes run in one transaction; on error the whole input is
					// returned as failed.
					var queries = types.Select(tableType => "DELETE FROM " + tableType.Name).ToList();
					await _connection.RunInTransactionAsync(c =>
					{
						foreach (var query in queries)
							c.Execute(query);
					});
				}
				catch (Exception e)
				{
					_loggerService.TraceException(e);
					return types;
				}
			}
			// An empty list means every delete succeeded or nothing was requested.
			return new List<Type>();
		}

		/// <summary>
		/// All tables are created in one call. An error is only logged, and in every case the
		/// returned list is empty.
		/// </summary>
		public async Task<IEnumerable<Type>> CreateTablesAsync(IEnumerable<Type> types)
		{
			if (types != null)
			{
				try
				{
					var table = types.ToArray();
					await _connection.CreateTablesAsync(CreateFlags.None, table);
				}
				catch (Exception e)
				{
					_loggerService.TraceException(e);
				}
			}
			return new List<Type>();
		}

		public async Task<int> CountAsync<T>()
			  where T : new()
		{
			try
			{
				return await _connection.Table<T>().CountAsync();
			}
			catch (Exception e)
			{
				_loggerService.TraceException(e);
				return 0;
			}
		}

		public async Task<int> CountAsync<T>(Expression<Func<T, bool>> predicate)           
			where T : new()
		{
			try
			{
				return await _connection.Table<T>().Where(predicate).CountAsync();
			}
			catch (Exception e)
			{
				_loggerService.TraceException(e);
				return 0;
			}
		}

		/// <summary>
		/// The types list must not be null, because the foreach sits outside the try. Each table is
		/// dropped on its own, so a failure is logged and the rest are still dropped.
		/// </summary>
		public async Task<IEnumerable<Type>> DropTableAsync(IEnumerable<Type> types)
		{
			foreach (Type tableType in types)
			{
				try
				{
					await _connection.ExecuteAsync("DROP TABLE " + tableType.Name);
				}
				catch (Exception E)
				{
					_loggerService.TraceException(E);
				}
			}
			return new List<Type>();
		}

		public async Task<bool> ExistAsync<T>(Expression<Func<T, bool>> predicate)
			  where T : new()
		{
			try
			{
				// FindAsync returns the first matching row or null, so existence is a null check;
				// an error counts as not existing.
				var queryResult = await _connection.FindAsync(predicate);
				return queryResult != null;
			}
			catch (Exception e)
			{
				_loggerService.TraceException(e);
				return false;
			}
		}

		public async Task<IEnumerable<T>> QueryAsync<T>(string sqlQuery)
			   where T : new()
		{
			try
			{
				// The SQL text runs as given, with no bound parameters.
				return await _connection.QueryAsync<T>(sqlQuery);
			}
			catch (Exception e)
			{
				_loggerService.TraceException(e);
				return new T[0];
			}
		}

		public async Task<int> ExecuteAsync(string sqlQuery, TransactionObject transactionObject)
		{
			try
			{
				if (transactionObject == null)
					return await _connection.ExecuteAsync(sqlQuery);
				else
					return transactionObject.Sql.Execute(sqlQuery);
			}
			catch (Exception e)
			{
				_loggerService.TraceException(e);
				return 0;
			}
		}

		/// <summary>
		/// Builds "UPDATE &lt;class name&gt; SET &lt;column&gt; = &lt;value&gt; WHERE &lt;compiled
		/// predicate&gt;" with the SQL helpers. The new value is written into the text by
		/// SQL.GetSQLValue instead of being bound as a parameter. Returns the affected-row count,
		/// or 0 on error.
		/// </summary>
		public async Task<int> UpdateFieldAsync<T, TField>(
			Expression<Func<T, TField>> field,
			TField newValue,
			Expression<Func<T, bool>> predicate,
			TransactionObject transactionObject)
		{
			try
			{
				StringBuilder command = new StringBuilder();
				command.Append(SQL.Update);
				command.Append(typeof(T).Name + " ");
				command.Append(SQL.Set);
				command.Append(SQL.GetSQLColumnLightName(field) ?? "");
				command.Append(" = ");
				command.Append(SQL.GetSQLValue(newValue) + " ");
				command.Append(SQL.Where ?? "");
				command.Append(SQL.CompileExpr(predicate));

				if (transactionObject == null)
					return await _connection.ExecuteAsync(command.ToString());
				else
					return transactionObject.Sql.Execute(command.ToString());
			}
			catch (Exception e)
			{
				_loggerService.TraceException(e);
				return 0;
			}
		}

		/// <summary>
		/// Sets the column to REPLACE(column, ?, ?) in the matching rows. Example: "a-b-a" with
		/// oldValue "a" and newValue "x" becomes "x-b-x". A null value is sent as an empty string,
		/// and an empty oldValue leaves the text unchanged.
		/// </summary>
		public async Task<int> ReplaceFieldAsync<T, TField>(
			Expression<Func<T, TField>> field,
			string newValue,
			string oldValue,
			Expression<Func<T, bool>> predicate,
			TransactionObject transactionObject)
		{
			try
			{
				StringBuilder command = new StringBuilder();
				command.Append(SQL.Update);
				command.Append(typeof(T).Name + " ");
				command.Append(SQL.Set);
				command.Append(SQL.GetSQLColumnLightName(field) ?? "");
				command.Append(" = ");
				command.Append("REPLACE(");
				command.Append(SQL.GetSQLColumnLightName(field) + ", ");
				command.Append("?, ");
				command.Append("?) ");
				command.Append(SQL.Where ?? "");
				command.Append(SQL.CompileExpr<T>(predicate));

				// The argument order matters: the first placeholder receives oldValue and the
				// second receives newValue.
				if (transactionObject == null)
					return await _connection.ExecuteAsync(command.ToString(), oldValue ?? "", newValue ?? "");
				else
					return transactionObject.Sql.Execute(command.ToString(), oldValue ?? "", newValue ?? "");
			}
			catch (Exception e)
			{
				_loggerService.TraceException(e);
				return 0;
			}
		}

		public async Task<T> ExecuteScalarAsync<T>(string sqlQuery)
		{
			try
			{
				// On error default(T) is returned, for example 0 for int, which cannot be told
				// apart from a real 0 result.
				return await _connection.ExecuteScalarAsync<T>(sqlQuery);
			}
			catch (Exception e)
			{
				_loggerService.TraceException(e);
				return default(T);
			}
		}

		public async Task<T> FindAsync<T>(Expression<Func<T, bool>> predicate)
			where T : new()
		{
			try
			{
				// Without an ORDER BY, which matching row comes first is up to SQLite. No match or
				// an error returns default(T).
				return await _connection.Table<T>().Where(predicate).FirstOrDefaultAsync();
			}
			catch (Exception e)
			{
				_loggerService.TraceException(e);
				return default(T);
			}
		}

		/// <summary>
		/// Sorting happens before the first row is taken, so isDescending true returns the match
		/// with the largest orderExpr value.
		/// </summary>
		public async Task<T> FindAsync<T, U>(Expression<Func<T, bool>> predicate, Expression<Func<T, U>> orderExpr, bool isDescending)
			where T : new()
		{
			try
			{
				var query = _connection.Table<T>().Where(predicate);
				if (isDescending)
					query = query.OrderByDescending(orderExpr);
				else
					query = query.OrderBy(orderExpr);

				return await query.FirstOrDefaultAsync();
			}
			catch (Exception e)
			{
				_loggerService.TraceException(e);
				return default(T);
			}
		}

		#endregion public Methods
	}

	/// <summary>
	/// Holds the synchronous connection that sqlite-net passes to a transaction callback. Sql is
	/// internal, so only this assembly can run statements through it.
	/// </summary>
	public class TransactionObject
	{
		internal SQLiteConnection Sql { get; }

		public TransactionObject(SQLiteConnection x)
		{
			Sql = x;
		}
	}
}
