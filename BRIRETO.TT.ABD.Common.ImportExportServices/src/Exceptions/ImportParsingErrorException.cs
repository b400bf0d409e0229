/*
 * Carries a JSON parsing error along with the line, the position and the JSON path where it
 * occurred; DataImporter fills these three properties from Json.NET's reader exception.
 */
using System;

namespace BRIRETO.TT.ABD.Common.ImportExportServices.Exceptions
{
    public class ImportParsingErrorException : Exception
    {
        public ImportParsingErrorException()
        {
        }
        public ImportParsingErrorException(string message) : base(message)
        {
        }
        public ImportParsingErrorException(string message, Exception inner) : base(message, inner)
        {
        }

        public int LineNumber { get; set; }
        public int LinePosition { get; set; }
        public string Path { get; set; }    
    }
}
