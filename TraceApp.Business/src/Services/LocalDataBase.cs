/*
 * Keeps a single LiteDB file in the Personal folder and offers generic per-type operations behind
 * Task-returning methods that do their work synchronously and return completed tasks. The
 * LiteDatabase is created by the Database property under _lock, and DisposeDataBase clears it
 * under the same lock, so a call after a dispose or erase reopens or recreates the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using LiteDB;

namespace TraceApp.Business.Services
{
    /// <summary>
    /// LiteDB store in the app data folder, holding the documents that do not go to SQLite (as-built
    /// drawings and flow sequences), one collection per type. The file is opened on first use.
    /// </summary>
    public class LocalDataBase : ILocalDataBase
    {
        private const string DATABASE_NAME = "LocalDataBase.db";

        private readonly object _lock = new object();

        private LiteDatabase _database;

        /// <summary>
        /// SpecialFolderOption.Create makes the folder exist before the file path is built.
        /// </summary>
        public string DatabasePath { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), DATABASE_NAME);

        private LiteDatabase Database
        {
            get
            {
                lock (_lock)
                {
                    // The lock lets only one caller create the instance; the returned instance is
                    // then used outside the lock.
                    return _database ??= new LiteDatabase(DatabasePath);
                }
            }
        }

        public Task Init()
        {
            // Reads Database only to open the file now rather than on the first query.
            _ = Database;
            return Task.CompletedTask;
        }

        public Task<List<T>> GetAllAsync<T>()
        {
            // ToList reads the whole collection before the task is returned.
            return Task.FromResult(Database.GetCollection<T>().FindAll().ToList());
        }

        public Task<T> GetFirstOrDefaultAsync<T>(Expression<Func<T, bool>> predicate)
        {
            return Task.FromResult(Database.GetCollection<T>().FindOne(predicate));
        }

        public Task InsertOrUpdateAsync<T>(T item)
        {
            // Upsert inserts a document whose id is new and replaces the stored one otherwise.
            Database.GetCollection<T>().Upsert(item);
            return Task.CompletedTask;
        }

        public Task InsertOrUpdateAllAsync<T>(IEnumerable<T> items)
        {
            Database.GetCollection<T>().Upsert(items);
            return Task.CompletedTask;
        }

        public Task DeleteAsync<T>(Expression<Func<T, bool>> predicate)
        {
            Database.GetCollection<T>().DeleteMany(predicate);
            return Task.CompletedTask;
        }

        public Task DeleteAllAsync<T>()
        {
            Database.GetCollection<T>().DeleteAll();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Closes the file and deletes it; the next use starts an empty one.
        /// </summary>
        public Task<bool> EraseDatabase()
        {
            try
            {
                // The connection is released before the file is deleted; an exception from either
                // step comes back as false instead of being thrown.
                DisposeDataBase();
                File.Delete(DatabasePath);
                return Task.FromResult(true);
            }
            catch (Exception)
            {
                return Task.FromResult(false);
            }
        }

        public void DisposeDataBase()
        {
            lock (_lock)
            {
                _database?.Dispose();
                // Clearing the field makes the next Database access open a new file.
                _database = null;
            }
        }

        public void Dispose()
        {
            DisposeDataBase();
        }
    }
}
