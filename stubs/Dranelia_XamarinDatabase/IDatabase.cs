// Stand-in for Dranelia_XamarinDatabase (in-house document-store wrapper, not served): the two
// interfaces TraceApp's ILocalDataBase inherits, with the members its services call.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Dranelia_XamarinDatabase.Interfaces
{
    /// <summary>
    /// Documents kept in one collection per type, keyed by the type's id.
    /// </summary>
    public interface IDatabase
    {
        Task<List<T>> GetAllAsync<T>();

        Task<T> GetFirstOrDefaultAsync<T>(Expression<Func<T, bool>> predicate);

        /// <summary>
        /// Inserts the document, or replaces the stored one with the same id.
        /// </summary>
        Task InsertOrUpdateAsync<T>(T item);

        Task InsertOrUpdateAllAsync<T>(IEnumerable<T> items);

        Task DeleteAsync<T>(Expression<Func<T, bool>> predicate);

        Task DeleteAllAsync<T>();
    }

    /// <summary>
    /// The file the documents are kept in.
    /// </summary>
    public interface IDatabaseFile
    {
        string DatabasePath { get; }
    }
}
