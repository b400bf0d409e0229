/*
 * Declares the contract for ABD records of type Data: posting a sketch, searching, reading all,
 * saving one or many, deleting one or all, migrating from a folder, converting an input DTO, and
 * syncing.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BRIRETO.TT.ABD.Common.DTO.Data;
using TraceApp.Model;
using TraceApp.Model.RestModel;
using TraceApp.Model.DTO;

namespace TraceApp.Business
{
    public interface IABDService
    {
        Task PostABDSketchToServer(Data data);

        /// <summary>
        /// The token is nullable and defaults to null, so callers may leave it out.
        /// </summary>
        Task<List<Data>> SearchAbds(AbdRequest searchRequest, CancellationToken? token = null);

        Task<List<Data>> GetAllABD();

        Task SaveABD(Data abd);

        Task SaveAllABD(IEnumerable<Data> abds);

        Task MigrateOldAbdToDataBase(string listFolder);

        Task DeleteAll();

        Task Delete(Data data);

        Task<Data> ConvertDTOToABDFormat(ABDInputDataDTO dataDTO);

        Task SyncAll();
    }
}
