/*
 * Declares fetch-and-save, bulk delete and lookups by id, by name or all, for construction sites
 * and jobs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Business
{
    public interface IConstructionSiteService
    {
        /// <summary>
        /// Limit and since are nullable, so a call may leave either unset.
        /// </summary>
        Task GetAndSaveConstructionSiteAsync(int offset, int? limit, DateTime? since);

        Task DeleteAllConstructionSiteAsync();

        Task<ConstructionSite> GetConstructionSiteByIdAsync(int siteId);

        Task<JobModel> GetJobByNameAsync(string jobName);

        Task<IEnumerable<JobModel>> GetAllJobsAsync();

        Task<JobModel> GetJobAsync(int jobId);

        Task<IEnumerable<ConstructionSite>> GetAllConstructionSites();
    }
}
