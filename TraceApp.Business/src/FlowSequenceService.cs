/*
 * Keeps the flow sequence list in the local database and serves it sorted and filtered by type.
 * FetchFlowSequence pulls the full list through the REST helper and replaces the local table.
 * GetAll sorts the rows by type, then by DisplayOrder. The required and optional getters filter
 * that sorted list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TraceApp.Business.Abstract;
using TraceApp.Business.Services;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Business
{
    public class FlowSequenceService : ServiceBase, IFlowSequenceService
    {
        private readonly ILocalDataBase _localDataBase;

        private readonly IRestHttpHelper _restHttpHelper;

        public FlowSequenceService(
            ILoginService loginService,
            ILoggerService loggerService,
            INetworkService networkService,
            ILocalDataBase localDataBase,
            IRestHttpHelper restHttpHelper) : base(loginService, loggerService, networkService)
        {
            _restHttpHelper = restHttpHelper;
            _localDataBase = localDataBase;
        }

        public async Task<List<FlowSequence>> GetAll()
        {
            var sequences = await _localDataBase.GetAllAsync<FlowSequence>();
            // A null result from the database becomes an empty list, so callers can always
            // enumerate.
            return sequences == null ? new List<FlowSequence>() : sequences.OrderBy(x => x.FlowSequenceType).ThenBy(x => x.DisplayOrder).ToList();
        }

        public Task<List<FlowSequence>> GetRequiredSequence()
        {
            return GetAllFromFlowType(FlowSequenceType.Required);
        }

        public Task<List<FlowSequence>> GetOptionalSequence()
        {
            return GetAllFromFlowType(FlowSequenceType.Optional);
        }

        public async Task FetchFlowSequence()
        {
            try
            {
                // If the download throws, the catch runs before the delete, and the stored
                // sequences are kept.
                var flowSequences = await _restHttpHelper.GetWithCredential<IEnumerable<FlowSequence>>(RestServiceType.Flows);
                // The table is cleared before the insert, so sequences missing from the server
                // disappear locally. A failed insert after this point leaves the table empty.
                await _localDataBase.DeleteAllAsync<FlowSequence>();
                await _localDataBase.InsertOrUpdateAllAsync(flowSequences);
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to fetch flow sequence");
                // Errors are logged and swallowed. The caller's task completes normally either
                // way.
                LoggerService.TraceException(e);
            }
        }

        private async Task<List<FlowSequence>> GetAllFromFlowType(FlowSequenceType flowSequenceType)
        {
            var sequences = await GetAll();
            // Filtering the already-sorted list keeps each type's items in DisplayOrder order.
            return sequences.Where(x => x.FlowSequenceType == flowSequenceType).ToList();
        }
    }
}
