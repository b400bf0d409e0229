/*
 * Storage contract for a local SQLite database, with one table per model type named after the
 * class. Reads take LINQ predicates that are translated to SQL. The WithChildren methods also load
 * or save related objects. Overloads that take a TransactionObject run on the connection that
 * RunInTransactionAsync hands out, so several writes commit or roll back together. The bool and
 * int results report success or affected rows instead of throwing.
 */
using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TraceApp.DAL
{
	public interface ISQLiteService
	{
		Task<bool> CreateTableAsync<T>() where T : new();
		Task<IEnumerable<Type>> CreateTablesAsync(IEnumerable<Type> types);
		Task<bool> DropTableAsync<T>() where T : new();
		Task<T> FindAsync<T>(Expression<Func<T, bool>> predicate)
			where T : new();
		Task<T> FindAsync<T, U>(Expression<Func<T, bool>> predicate, Expression<Func<T, U>> orderExpr, bool isDescending)
			where T : new();
		/// <summary>
		/// Returns the types whose tables failed to drop.
		/// </summary>
		Task<IEnumerable<Type>> DropTableAsync(IEnumerable<Type> types);
		Task<bool> TableExists(Type type);
		Task<bool> InsertAsync<T>(T models);
		Task<bool> InsertAsync<T>(T models, TransactionObject transactionObject);
		Task<bool> InsertAsync<T>(IEnumerable<T> models);
		Task<bool> InsertAsync<T>(IEnumerable<T> models, TransactionObject transactionObject);
		Task<bool> InsertWithChildrenAsync<T>(T model);
		Task<bool> InsertOrReplaceAllWithChildrenAsync<T>(IEnumerable<T> model);
		Task<bool> ReplaceAsync<T>(IEnumerable<T> models);
		Task<bool> ReplaceWithChildrenAsync<T>(T model);
		Task<bool> UpdateAsync<T>(T model);
		Task<bool> UpdateAsync<T>(IEnumerable<T> Models);
		Task<bool> UpdateWithChildrenAsync<T>(T Model);
		Task<IEnumerable<T>> GetAllAsync<T>() where T : new();
		Task<IEnumerable<T>> GetAsync<T>(Expression<Func<T, bool>> predicate)
			where T : new();
		Task<T> GetWithChildrenAsync<T>(Expression<Func<T, bool>> predicate)
			where T : new();
		Task<T> GetFirstWithChildrenAsync<T>()
			where T : new();
		Task<IEnumerable<T>> GetAllWithChildrenAsync<T>()
			where T : new();
		Task<int> UpdateFieldAsync<T, TField>(
			Expression<Func<T, TField>> field,
			TField newValue,
			Expression<Func<T, bool>> predicate,
			TransactionObject transactionObject = null);
		/// <summary>
		/// Replaces each occurrence of oldValue inside the stored text of the column with newValue,
		/// in the matching rows only; it does not overwrite the whole value.
		/// </summary>
		Task<int> ReplaceFieldAsync<T, TField>(
			Expression<Func<T, TField>> field,
			string newValue,
			string oldValue,
			Expression<Func<T, bool>> predicate,
			TransactionObject transactionObject = null);
		Task<bool> DeleteAsync<T>(Expression<Func<T, bool>> predicate)
			where T : new();
		Task<int> DeleteAllAsync<T>();
		/// <summary>
		/// Returns the types that failed; an empty result means success or an empty input.
		/// </summary>
		Task<IEnumerable<Type>> DeleteAllAsync(IEnumerable<Type> types);
		Task<bool> ExistAsync<T>(Expression<Func<T, bool>> predicate)
			where T : new();
		Task<IEnumerable<T>> QueryAsync<T>(string sqlQuery)
			where T : new();
		Task<int> CountAsync<T>()
			where T : new();
		Task<int> CountAsync<T>(Expression<Func<T, bool>> predicate)
			where T : new();
		/// <summary>
		/// The action receives a TransactionObject for its writes; an exception it throws rolls
		/// back every write.
		/// </summary>
		Task<bool> RunInTransactionAsync(Func<TransactionObject, Task> action);
		Task<int> ExecuteAsync(string sqlQuery, TransactionObject transactionObject);
		Task<T> ExecuteScalarAsync<T>(string sqlQuery);
	}
}
