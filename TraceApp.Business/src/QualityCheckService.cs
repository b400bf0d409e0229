/*
 * Keeps a local SQLite copy of quality-check lists, steps and instructions in line with the
 * tracking server, and answers UI queries about quality state. Downloads first check connectivity,
 * then run inside the base class's unauthorized-retry wrapper. Each request builds its URL from
 * the selected login's region tracking URL plus licence and installer ids, and authenticates with
 * the stored credential token. GetAllQcListAsync falls back to a full download when the local list
 * table is empty. SyncStepQa posts one step and writes the server's picture fields back through
 * the pictures service. The status helpers map a Quality record to an asset image name or a
 * ModuleStatus colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TraceApp.Model;
using TraceApp.Model.RestModel;
using TraceApp.Business.Abstract;
using TraceApp.DAL;
using TraceApp.Model.SQLTableModel;
using static TraceApp.DAL.ApiCaller.QcListCaller;

namespace TraceApp.Business
{
    public class QualityCheckService :
        RepositoryBase,
        IQualityCheckService
    {

        protected readonly IRestHttpRequest _restHttpRequest;
        protected readonly IAccountStoreService _accountStoreService;
        protected readonly IScanService _scanService;
        protected readonly IPicturesService _picturesService;

        /// <summary>
        /// Each extra dependency is null-checked here, so a missing one fails at construction
        /// rather than on first use; login, logger, network and SQLite services go to the base
        /// class.
        /// </summary>
        public QualityCheckService(
            ILoginService loginService,
            ILoggerService loggerService,
            IAccountStoreService accountStoreService,
            INetworkService networkService,
            IRestHttpRequest restHttpRequest,
            ISQLiteService sqliteService,
            IPicturesService picturesService,
            IScanService scanService
        ) : base(
            loginService,
            loggerService,
            networkService,
            sqliteService
        )
        {
            _restHttpRequest = restHttpRequest ?? throw new ArgumentNullException(nameof(restHttpRequest));
            _accountStoreService = accountStoreService ?? throw new ArgumentNullException(nameof(accountStoreService));           
            _scanService = scanService ?? throw new ArgumentNullException(nameof(scanService));
            _picturesService = picturesService ?? throw new ArgumentNullException(nameof(picturesService));
        }

        /// <summary>
        /// Writes through UpdateAsync only; this method has no separate insert call.
        /// </summary>
        public async Task AddOrUpdateQuality(Quality quality)
        {

            await SQLiteService.UpdateAsync<Quality>(quality).ConfigureAwait(false);

        }

        

        /// <summary>
        /// A null idList asks for the whole catalogue and reconciles it with local lists; a value
        /// asks for that one list only. Connectivity is checked once, before and outside the retry
        /// wrapper.
        /// </summary>
        public async Task GetAndSaveAllQcAsync(int? idList)
        {
            this.CheckConnectivity("No Network when get QcList");
            await RetryOnUnauthorizedException(async () =>
            {
                await ProcessQualityCheckAsync(idList);

            });


        }

        private async Task ProcessQualityCheckAsync(int? idList)
        {
            // The credential supplies the Authorization header, and the login data supplies the
            // base URI and the path ids.
            var credential = await _accountStoreService.GetCredential().ConfigureAwait(false);
            var loginToken = await LoginService.GetSelectedLoginDataAsync();
            var qualityCheckList = await _restHttpRequest
                .SetServiceBaseUri(new Uri(loginToken.Region.tracking_url))
                .SetOperationUri(GetQcList(loginToken.LicenceId.ToString(), loginToken.InstallerId.ToString(), idList))
                .AddHeader("Accept", "application/json")
                .AddAuthorizationHeader(credential.TokenValue)
                .GetAsync<QualityCheckModel>()
                .ConfigureAwait(false);
            //Update Or insert QC List
            if (!idList.HasValue) //If Desynchronised request
            {
                // Full sync: local lists and server lists are matched by Id in both directions.
                var qcListsInDatabase = await SQLiteService.GetAllAsync<QcList>().ConfigureAwait(false);

                // Local lists absent from the response are soft-deleted by stamping Deleted with
                // UTC now, not removed. Example: local ids 1,2,3 and server ids 2,3,4 mark 1
                // deleted, insert 4, and leave 2 and 3 untouched.
                var cList = qcListsInDatabase.Where(x => !qualityCheckList.Lists.Any(y => y.Id == x.Id));

                var addedList = qualityCheckList.Lists.Where(x => !qcListsInDatabase.Any(y => y.Id == x.Id));
                //Update Deleted List
                foreach (var list in cList ?? Enumerable.Empty<QcList>())
                {
                    await SQLiteService.UpdateFieldAsync<QcList, DateTime?>(x => x.Deleted, DateTime.UtcNow, x => x.Id == list.Id).ConfigureAwait(false);
                }
                //Add When New List
                foreach (var item in addedList ?? Enumerable.Empty<QcList>())
                {

                    await SQLiteService.InsertAsync<QcList>(item).ConfigureAwait(false);
                }
            }
            else
            {
                // Targeted request: every returned list is inserted with no comparison against
                // local rows.
                foreach (var item in qualityCheckList.Lists)
                {

                    await SQLiteService.InsertAsync<QcList>(item).ConfigureAwait(false);

                }
            }
            // Add new Step
            foreach (var item in qualityCheckList.Steps)
            {
                // Steps are inserted in both branches, copied field by field into a new QcStep.
                await SQLiteService.InsertAsync<QcStep>(new QcStep()
                {
                    Id = item.Id,
                    ListId = item.ListId,
                    Name = item.Name,
                    PhotoName = item.PhotoName,
                    PhotoLink = item.PhotoLink,
                    Modified = item.Modified,
                    Rank = item.Rank
                }).ConfigureAwait(false);
            }

            // Add new Instruction
            foreach (var item in qualityCheckList.Instructions)
            {
                // Instructions are inserted exactly as received.
                await SQLiteService.InsertAsync<QcInstruction>(item).ConfigureAwait(false);
            }
        }



        /// <summary>
        /// Offset and limit pick a page of local scans; the server is called only when that page
        /// has at least one scan.
        /// </summary>
        public async Task GetAndSaveAllQualityDataAsync(int offset, int? limit, DateTime? since)
        {
            var scanIdsStr = await getScanIds(offset, limit);
            if (scanIdsStr.Ids.Any())
            {
                await _scanService.GetUpdatedQualitiesDataAsync(scanIdsStr).ConfigureAwait(false);

            }

        }


        /// <summary>
        /// Collects the ScanId of each scan row in the requested page, in the query's order, into a
        /// QualityCheckRequest.
        /// </summary>
        private async Task<QualityCheckRequest> getScanIds(int offset, int? limit)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Builds "select all from Scan order by LastUpdate desc limit N offset M", so the most
            // recently updated scans come first. A null limit is written as -1, which SQLite
            // reads as no limit.
            stringBuilder.Append(SQL.SelectAll).Append(SQL.From).Append("Scan")
                  .Append(SQL.Order).Append(SQL.GetSQLColumnName<Scan>(x => x.LastUpdate)).Append(SQL.Desc).Append(SQL.Limit)
                  .Append(limit ?? -1).Append(SQL.Offset).Append(offset);
            var qcIds = new QualityCheckRequest();
            var datas = await SQLiteService.QueryAsync<Scan>(stringBuilder.ToString()).ConfigureAwait(false);

            var lstIdScan = new List<string>();
            foreach (Scan data in datas)
            {
                lstIdScan.Add(data.ScanId);
            }
            qcIds.Ids = lstIdScan.AsEnumerable();
            return qcIds;
        }

        /// <summary>
        /// Returns true when the server answered with a body, false when the response was null.
        /// </summary>
        public async Task<bool> SyncStepQa(QualityStep qualityStep, string scanId)
        {
            this.CheckConnectivity("No Network when set tracking");
            return await RetryOnUnauthorizedException(async () =>
            {
                return await ProcessSyncStepQa(qualityStep, scanId);

            });

        }

        private async Task<bool> ProcessSyncStepQa(QualityStep qualityStep, string scanId)
        {
            var credential = await _accountStoreService.GetCredential().ConfigureAwait(false);
            var loginToken = await LoginService.GetSelectedLoginDataAsync();
            var qcStepData = await _restHttpRequest
                  .SetServiceBaseUri(new Uri(loginToken.Region.tracking_url))
                  .SetOperationUri(GetStep(loginToken.LicenceId.ToString(), loginToken.InstallerId.ToString(), scanId))
                  .AddHeader("Accept", "application/json")
                  .AddAuthorizationHeader(credential.TokenValue)
                  .SetBody(qualityStep)
                  .PostAsync<QualityStep>()
                  .ConfigureAwait(false);
            // Only when the response carries a picture: its status, date and author are copied
            // onto the caller's own object, which is then marked unsent and saved locally. The
            // passed qualityStep is therefore changed in place.
            if (qcStepData?.Picture != null)
            {
                qualityStep.Picture.Status = qcStepData.Picture.Status;
                qualityStep.Picture.Date = qcStepData.Picture.Date;
                qualityStep.Picture.AuthorId = qcStepData.Picture.AuthorId;
                qualityStep.Picture.Sent = false;
                await ReplaceQcStepData(qualityStep);
            }
            return qcStepData != null;
        }

        private async Task ReplaceQcStepData(QualityStep qualityStep)
        {
            //update photo 
            await _picturesService.AddOrUpdatePictureAsync(qualityStep.Picture).ConfigureAwait(false);

        }


        /// <summary>
        /// Lazily fills the table: an empty local result triggers a full download and a second
        /// read. Lists come back ordered by Rank, or as an empty list, never null; rows with
        /// Deleted set are not filtered out here.
        /// </summary>
        public async Task<IEnumerable<QcList>> GetAllQcListAsync()
        {
            var result = await SQLiteService.GetAllAsync<QcList>().ConfigureAwait(false);
            if (result == null || result.Count() == 0)
            {
                await GetAndSaveAllQcAsync(null);
                result = await SQLiteService.GetAllAsync<QcList>().ConfigureAwait(false);
            }
            if (result != null && result.Any())
                return result.OrderBy(x => x.Rank);
            return new List<QcList>();
        }
        /// <summary>
        /// Returns the steps whose ListId matches, in storage order, or an empty list instead of
        /// null.
        /// </summary>
        public async Task<IEnumerable<QcStep>> GetAllQcStepsByListAsync(QcList qcList)
        {
            var result = await SQLiteService.GetAsync<QcStep>(x => x.ListId == qcList.Id).ConfigureAwait(false);
            if (result != null && result.Any())
                return result;
            return new List<QcStep>();

        }
        /// <summary>
        /// Instructions must match both the step's list and the step itself, since a step id is
        /// paired with its ListId.
        /// </summary>
        public async Task<IEnumerable<QcInstruction>> GetAllQcIntructionsByStepAsync(QcStep qcStep)
        {
            var result = await SQLiteService.GetAsync<QcInstruction>(x => x.ListId == qcStep.ListId && x.StepId == qcStep.Id).ConfigureAwait(false);
            if (result != null && result.Any())
                return result;
            return new List<QcInstruction>();
        }

        /// <summary>
        /// The three table deletes start together and this completes when all have finished.
        /// </summary>
        public async Task DeleteAllQualityCheckAsync()
        {
            await Task.WhenAll(SQLiteService.DeleteAllAsync<QcList>(), SQLiteService.DeleteAllAsync<QcStep>(),
                              SQLiteService.DeleteAllAsync<QcInstruction>());
        }

       /// <summary>
       /// First local Quality for the scan id, or null when none exists.
       /// </summary>
       public async Task<Quality> GetQuality(string id)
        {
            var result = await SQLiteService.GetAsync<Quality>(x => x.ScanId == id).ConfigureAwait(false);
                return result.FirstOrDefault();
          
        }

        public async Task<IEnumerable<Picture>> GetPicture(string id)
        {
            var result = await SQLiteService.GetAsync<Picture>(x => x.ScanId == id).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// With no Quality record the image depends on the picture count: 0 gives an empty string,
        /// 1 to 5 give a numbered green asset (3 gives TraceApp.Assets.3_green.png), and 6 or more,
        /// or a negative count, give the to-check image.
        /// </summary>
        public string GetQualityChechStatus(Quality quality, int picturecount)
        {
            if(quality == null)
            {
                if (picturecount == 0) return "";
                if (picturecount > 0 && picturecount < 6) return String.Format("TraceApp.Assets.{0}_green.png", picturecount);
                else return "TraceApp.Assets.pastille_qc_to_check.png";
            }
            switch (quality.Status)
            {
  
                case QualityCheckStatus.ToCheck:
                    return "TraceApp.Assets.pastille_qc_to_check.png";
                case QualityCheckStatus.Approved:
                    return "TraceApp.Assets.pastille_qc_approved.png";
                case QualityCheckStatus.NotApproved:
                    return "TraceApp.Assets.pastille_qc_not_approved.png";
           
                case QualityCheckStatus.Updated:
                    return "TraceApp.Assets.pastille_qc_updated.png";
            }
            // Any status not handled above falls back to the to-check image.
            return "TraceApp.Assets.pastille_qc_to_check.png";
        }

        /// <summary>
        /// No record gives Grey, Approved gives Green, NotApproved gives Red, and every other
        /// status gives Orange.
        /// </summary>
        public ModuleStatus GetQualityCheckStatus(Quality quality)
        {
            if (quality == null)
            {
                //No Check
                return ModuleStatus.Grey;
            }
            switch (quality.Status)
            {
                case QualityCheckStatus.Approved:
                    return ModuleStatus.Green;
                case QualityCheckStatus.NotApproved:
                    return ModuleStatus.Red;
         
                default:
                    return ModuleStatus.Orange;
            }
        }



        /// <summary>
        /// Only the ScanId and Status columns are selected, so other Quality properties stay at
        /// their defaults; rows are limited to scan ids returned by the base-class subquery for
        /// this offset and limit.
        /// </summary>
        public async Task<IEnumerable<Quality>> GetAllQualities(int offset, int limit)
        {

            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(SQL.Select).Append($"{SQL.GetSQLColumnName<Quality>(x => x.ScanId)},").Append(SQL.GetSQLColumnName<Quality>(x => x.Status)).Append(SQL.From)
                .Append("Quality").Append(SQL.Where).Append(SQL.GetSQLColumnName<Quality>(x => x.ScanId)).Append(SQL.In)
                .AppendFormat(" ({0} )", ProductListSubQueryFilter(offset, limit));
            var datas = await SQLiteService.QueryAsync<Quality>(stringBuilder.ToString()).ConfigureAwait(false);
            return datas;
        }

       /// <summary>
       /// Null when no step has that id.
       /// </summary>
       public async Task<QcStep> GetStepById(int stepId)
        {
            var result = await SQLiteService.GetAsync<QcStep>(x => x.Id == stepId).ConfigureAwait(false);
            return result.FirstOrDefault();

        }
        public async Task<bool> CheckQcList(int id)
        {
            return await SQLiteService.ExistAsync<QcList>(x => x.Id == id).ConfigureAwait(false);
        }


    }
}
