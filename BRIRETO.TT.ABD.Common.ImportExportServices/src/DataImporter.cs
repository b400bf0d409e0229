using System;
using System.IO;
using BRIRETO.TT.ABD.Common.DTO;
using BRIRETO.TT.ABD.Common.DTO.Data;
using BRIRETO.TT.ABD.Common.ImportExportServices.Exceptions;
using BRIRETO.TT.ABD.Common.ImportExportServices.Interface;
using BRIRETO.TT.ABD.Common.ImportExportServices.Utils;
using Newtonsoft.Json;

namespace BRIRETO.TT.ABD.Common.ImportExportServices
{
    /// <summary>
    ///     Reads an input file and store its content to a Data.
    /// </summary>
    public class DataImporter : IDataImporter
    {
        private const string JSON_FILE_EXTENSION = ".json";

        public DataImporter()
        {
        }

        /// <summary>
        ///     Imports the data at <paramref name="filePath" />.
        /// </summary>
        /// <param name="filePath">A json file</param>
        /// <param name="options">
        ///     Import options. If no options are provided, default options are used.
        ///     See <see cref="DataImportExportOptions" /> for more informations.
        /// </param>
        /// <exception cref="FileNotFoundException">When not file is not found at <paramref name="filePath" />.</exception>
        /// <exception cref="InvalidDataException">
        ///     When <paramref name="filePath" /> has an extension that is not ".json".
        /// </exception>
        /// <exception cref="Exception">
        ///     When content could not be deserialized to an Data object.
        /// </exception>
        /// <exception cref="ImportParsingErrorException">
        ///     When <paramref name="filePath" /> could not be parsed because of incorrect Json.
        /// </exception>
        /// <returns>
        ///     An valid <see cref="Data" /> instance corresponding to <paramref name="filePath" />'s
        ///     <see cref="Data" />.
        /// </returns>
        public Data Import(string filePath, DataImportExportOptions options = null)
        {
            // Existence is checked before the extension, so a missing file reports
            // FileNotFoundException even when its extension is wrong.
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("The file to import was not found");
            }

            // The comparison is exact and case-sensitive, so "data.JSON" is rejected.
            if (Path.GetExtension(filePath) != JSON_FILE_EXTENSION)
            {
                throw new InvalidDataException("Trying to import a file that is not a json");
            }

            using (StreamReader fs = new StreamReader(filePath))
            {
                return this.Import(fs, options);
            }
        }

        /// <summary>
        ///     Imports the data inside the <paramref name="stream" />.
        /// </summary>
        /// <param name="stream">A text stream containing a json</param>
        /// <param name="options">
        ///     Import options. If no options are provided, default options are used.
        ///     See <see cref="DataImportExportOptions" /> for more informations.
        /// </param>
        /// <exception cref="InvalidDataException">
        ///     When <paramref name="stream" /> is null.
        /// </exception>
        /// <exception cref="Exception">
        ///     When content could not be deserialized to an Data object.
        /// </exception>
        /// <exception cref="ImportParsingErrorException">
        ///     When <paramref name="stream" /> could not be parsed because of incorrect Json.
        /// </exception>
        /// <returns>
        ///     An valid <see cref="Data" /> instance corresponding to the deserialized
        ///     <see cref="Data" />.
        /// </returns>
        public Data Import(StreamReader stream, DataImportExportOptions options = null)
        {
            try
            {
                // This check sits inside the try, but only JsonReaderException is translated, so
                // this exception reaches the caller unchanged.
                if (stream == null)
                {
                    throw new InvalidDataException("Stream is not instanciates");
                }

                if (options == null)
                {
                    options = new DataImportExportOptions();
                }

                string input = stream.ReadToEnd();
                Data data = options.ImportDeserialization(input);

                // A null result from deserialization becomes a plain Exception and is never
                // returned to the caller.
                if (data == null)
                {
                    throw new Exception("Unable to deserialize object");
                }

                // Options are applied after deserialization, so excluded sections are dropped even
                // when the file contains them.
                data.ApplyOptions(options);

                return data;
            }
            catch (JsonReaderException e)
            {
                // Only reader errors are translated. The line, position and JSON path are copied
                // so the caller can locate the bad input; other exceptions pass through unchanged.
                throw new ImportParsingErrorException(e.Message)
                {
                    LineNumber = e.LineNumber,
                    LinePosition = e.LinePosition,
                    Path = e.Path,
                };
            }
        }
    }
}
