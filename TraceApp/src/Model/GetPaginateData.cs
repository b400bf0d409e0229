/*
 * Bundles the callbacks and settings used to fetch one named resource in pages: a count query, a
 * fetch-and-save step, a clear step and an inserted-total query, plus a Limit and an optional
 * Since date. The first constructor takes all four callbacks from the caller, while the second
 * fills the count and total with fixed values.
 */
using System;
using System.Threading.Tasks;

namespace TraceApp.Model
{
    public class GetPaginateData
    {
        public string ResourceName { get; set; }

        public int Limit { get; set; }

        public Func<DateTime?, Task<int>> GetCountTask { get; set; }

        public Func<int, int?, DateTime?, Task> GetDataAndSaveTask  { get; set; }

        public Func<Task> ClearDataTask { get; set; }

        public Func<Task<int>> GetTotalInsertTask { get; set; }

        public DateTime? Since { get; set; }

        public GetPaginateData(string resourceName, Func<DateTime?, Task<int>> getCountTask , Func<int, int?, DateTime?, Task> getDataAndSaveTask, Func<Task> clearDataTask , Func<Task<int>> getTotalInsertAsync, DateTime? since, int limit)
        {
            this.ResourceName = resourceName;
            this.Limit = limit;
            this.GetCountTask = getCountTask;
            this.GetDataAndSaveTask = getDataAndSaveTask;
            this.ClearDataTask = clearDataTask;
            this.GetTotalInsertTask = getTotalInsertAsync;
            this.Since = since;
        }

        public GetPaginateData(string resourceName, Func<int, int?, DateTime?, Task> getDataAndSaveTask, Func<Task> clearDataTask, DateTime? since)
        {
            this.ResourceName = resourceName;
            // The DateTime? argument is ignored; the count and the inserted total both report 1
            // and Limit is 1, so whatever reads these values sees a count of 1 with a Limit of 1.
            this.GetCountTask = (s) => { return Task.FromResult(1); };
            this.GetDataAndSaveTask = getDataAndSaveTask;
            this.ClearDataTask = clearDataTask;
            this.GetTotalInsertTask = () => { return Task.FromResult(1); };
            this.Limit = 1;
            this.Since = since;
        }

    }
}
