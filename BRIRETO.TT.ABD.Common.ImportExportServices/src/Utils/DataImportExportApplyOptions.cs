/*
 * Trims a Data in place: each section whose Include flag is false is set to null, and sections
 * with true flags stay untouched.
 */
using BRIRETO.TT.ABD.Common.DTO.Data;

namespace BRIRETO.TT.ABD.Common.ImportExportServices.Utils
{
    public static class DataImportExportApplyOptions
    {
        /// <summary>
        /// options must not be null; DataExporter and DataImporter substitute default options
        /// before calling this.
        /// </summary>
        public static void ApplyOptions(this Data data, DataImportExportOptions options)
        {
            if (!options.IncludeAssets)
            {
                data.Assets = null;
            }

            if (!options.IncludeMeasurements)
            {
                data.Measurements = null;
            }

            if (!options.IncludeProducts)
            {
                data.Products = null;
            }
        }
    }
}
