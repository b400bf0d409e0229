using System.Collections.Generic;
using System.Threading.Tasks;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Business
{
    /// <summary>
    /// Quality check lists, steps and instructions, plus quality records per scan.
    /// </summary>
    public interface IQualityCheckService
    {
        /// <summary>
        /// Checks the quality check list asynchronous.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        Task<bool> CheckQcList(int id);

        /// <summary>
        /// Gets all quality check asynchronous.
        /// </summary>
        /// <param name="idList">The identifier list.</param>
        /// <returns></returns>
        Task GetAndSaveAllQcAsync(int? idList);

        /// <summary>
        /// Deletes all quality check asynchronous.
        /// </summary>
        /// <returns></returns>
        Task DeleteAllQualityCheckAsync();

        /// <summary>
        /// Gets all quality check list asynchronous.
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<QcList>> GetAllQcListAsync();

        /// <summary>
        /// Gets all quality check step asynchronous.
        /// </summary>
        /// <param name="qcList">The qc list.</param>
        /// <returns></returns>
        Task<IEnumerable<QcStep>> GetAllQcStepsByListAsync(QcList qcList);

        /// <summary>
        /// Gets all quality check instruction asynchronous.
        /// </summary>
        /// <param name="qcStep">The qc step.</param>
        /// <returns></returns>
        Task<IEnumerable<QcInstruction>> GetAllQcIntructionsByStepAsync(QcStep qcStep);

        /// <summary>
        /// Gets all quality data asynchronous.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="limit">The limit.</param>
        /// <returns></returns>
        Task<IEnumerable<Quality>> GetAllQualities(int offset, int limit);

        /// <summary>
        /// Gets the quality asynchronous.
        /// </summary>
        /// <param name="scanid">The scanid.</param>
        /// <returns></returns>
        Task<Quality> GetQuality(string scanid);

        /// <summary>
        /// Get picture asynchronous.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        Task<IEnumerable<Picture>> GetPicture(string id);

        /// <summary>
        /// Adds the or update quality.
        /// </summary>
        /// <param name="quality">The quality.</param>
        /// <returns></returns>
        Task AddOrUpdateQuality(Quality quality);

        /// <summary>
        /// Gets the quality check status.
        /// </summary>
        /// <param name="quality">The quality.</param>
        /// <returns></returns>
        ModuleStatus GetQualityCheckStatus(Quality quality);

        /// <summary>
        /// Returns a status string and, unlike GetQualityCheckStatus, also takes a picture count.
        /// </summary>
        string GetQualityChechStatus(Quality quality, int picturecount);

        /// <summary>
        /// Gets all quality data asynchronous.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="limit">The limit.</param>
        /// <param name="since">Since</param>
        /// <returns></returns>
        Task GetAndSaveAllQualityDataAsync(int offset, int? limit, System.DateTime? since);

        /// <summary>
        /// Sends a single quality step for a scan. The bool reports the result.
        /// </summary>
        Task<bool> SyncStepQa(QualityStep qualityStep, string scanId);

        /// <summary>
        /// Looks up a stored step by its id.
        /// </summary>
        Task<QcStep> GetStepById(int stepId);
    }
}
