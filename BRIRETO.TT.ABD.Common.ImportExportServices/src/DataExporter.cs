using System.IO;
using BRIRETO.TT.ABD.Common.DTO.Data;
using BRIRETO.TT.ABD.Common.ImportExportServices.Interface;
using BRIRETO.TT.ABD.Common.ImportExportServices.Utils;

namespace BRIRETO.TT.ABD.Common.ImportExportServices
{
    /// <summary>
    ///     Stores a Data to a file or a stream.
    /// </summary>
    public class DataExporter : IDataExporter
    {
        public DataExporter()
        {
        }

        /// <summary>
        ///     Store <paramref name="dataToExport"/> to the <paramref name="streamwriter"/>
        /// </summary>
        /// <param name="streamwriter">Stream where the output will be written</param>
        /// <param name="dataToExport">Data that will be stored on the file</param>
        /// <param name="options">
        ///     Export options. If no options are provided, default options are used. 
        ///     See <see cref="DataImportExportOptions"/> for more informations. 
        /// </param>
        public void Export(StreamWriter streamwriter, Data dataToExport, DataImportExportOptions options = null)
        {
            if(options == null)
            {
                options = new DataImportExportOptions();
            }

            // This nulls the excluded sections on the caller's own object, so after export those
            // sections are also gone from dataToExport.
            dataToExport.ApplyOptions(options);
            string output = options.ExportSerialization(dataToExport);
            // Nothing is flushed here. A caller passing its own writer must flush or dispose it
            // before the output is complete.
            streamwriter.Write(output);
        }

        /// <summary>
        ///     Store <paramref name="dataToExport"/> to the file pointed by the <paramref name="filePath"/>
        /// </summary>
        /// <param name="filePath">File that will contain the exported data</param>
        /// <param name="dataToExport">Data that will be stored on the file</param>
        /// <param name="options">
        ///     Export options. If no options are provided, default options are used. 
        ///     See <see cref="DataImportExportOptions"/> for more informations. 
        /// </param>
        public void Export(string filePath, Data dataToExport, DataImportExportOptions options = null)
        {
            // File.Create overwrites an existing file. Disposing the writer flushes its buffered
            // text before the file is closed.
            using (FileStream fileStream = File.Create(filePath))
            using (StreamWriter stream = new StreamWriter(fileStream))
            {
                Export(stream, dataToExport, options);
            }
        }
    }
}
