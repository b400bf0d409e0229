/*
 * Declares two export entry points: one writes to an already open StreamWriter, the other writes
 * to a file path.
 */
using System.IO;
using BRIRETO.TT.ABD.Common.DTO.Data;

namespace BRIRETO.TT.ABD.Common.ImportExportServices.Interface
{
    public interface IDataExporter
    {
        void Export(StreamWriter streamWriter, Data dataToExport, DataImportExportOptions options = null);

        void Export(string filePath, Data dataToExport, DataImportExportOptions options = null);
    }
}
