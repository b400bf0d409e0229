/*
 * Extends the database and database-file interfaces with async setup, erase and disposal of the
 * local store.
 */
using System;
using System.Threading.Tasks;

namespace TraceApp.Business.Services
{
    public interface ILocalDataBase : Dranelia_XamarinDatabase.Interfaces.IDatabase, Dranelia_XamarinDatabase.Interfaces.IDatabaseFile, IDisposable
    {
        Task Init();
        Task<bool> EraseDatabase();
        void DisposeDataBase();
    }
}
