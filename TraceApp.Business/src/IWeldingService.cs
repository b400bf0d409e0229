/*
 * Declares the welding operations. They record welds manually or from a machine and read the weld
 * list or last weld for a scan id. They check for and fetch the weld in progress in three
 * variants, update status or details, and list machines. Every member returns a Task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Business
{
    public interface IWeldingService
    {
        Task<Connection> GetLastWelding(string scanId);
        Task AddWeldingManualAsync(string ScanId, string Ref, int WelderId, string CertificateNumber, WeldingStatus Status, string FusionRecord, DateTime Created, int? UserId, string DeviceId);
        /// <summary>
        /// Adds FusionNumber and SerialNumber to the shorter overload, so callers choose the
        /// overload by whether they hold those two values.
        /// </summary>
        Task AddWeldingManualAsync(string ScanId, string Ref, int WelderId, string CertificateNumber, WeldingStatus Status, string FusionRecord, DateTime Created, int? UserId, string DeviceId, int FusionNumber, string SerialNumber);
        Task<IEnumerable<Connection>> GetWeldindListAsync(string scanId);
        Task<bool> CheckWeldingInprogessAsync();
        Task<bool> CheckWeldingAutoInprogessAsync();
        Task<bool> CheckWeldingCNCInprogessAsync();
        Task AddWeldingAsync(string ScanId, string Ref, int WelderId, string CertificateNumber, WeldingStatus Status, string InputData, DateTime Created, int? UserId, string SerialNumber);
        /// <summary>
        /// Unlike the other AddWeldingAsync, this overload has no CertificateNumber and takes
        /// DeviceId, FusionRecord and FusionNumber instead of InputData.
        /// </summary>
        Task AddWeldingAsync(string ScanId, string Ref, int WelderId, WeldingStatus Status, DateTime Created, int? UserId, string DeviceId, string FusionRecord, int FusionNumber, string SerialNumber);
        Task UpdatdeWeldingStatusAsync(string weldingRef, WeldingStatus newStatus, int? userId);

        Task<IEnumerable<Connection>> GetAllWeldingAsync(int offset, int limit);
        Task<Connection> GetWeldingInprogess();
        Task<Connection> GetWeldingAutoInprogess();
        Task<Connection> GetWeldingCNCInprogess();

        Task<IEnumerable<string>> GetAllWeldingMachine();
        /// <summary>
        /// fusionNumber is nullable, so callers may pass a serial number without a fusion number.
        /// </summary>
        Task<bool> CheckWeldingExistAsync(string serialNumber, int? fusionNumber);
        Task UpdateWeldingAsync(string refWelding, string serialNumber, int fusionNumber, WeldingStatus weldingStatus, string file, int? id);
    }
}
