/*
 * Declares reading a Data either from a file path or from an open StreamReader, with optional
 * options.
 */
using System.IO;
using BRIRETO.TT.ABD.Common.DTO.Data;

namespace BRIRETO.TT.ABD.Common.ImportExportServices.Interface
{
    public interface IDataImporter
    {
        Data Import(string filePath, DataImportExportOptions options = null);

        Data Import(StreamReader stream, DataImportExportOptions options = null);
    }
}
