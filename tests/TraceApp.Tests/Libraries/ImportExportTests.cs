/*
 * Round-trips data from InputFileGenerator through DataExporter and DataImporter via a temporary
 * JSON file, and checks that an import option can drop the products while keeping the
 * measurements. It also checks that a malformed file, a missing file and a file renamed to .txt
 * each raise their own exception.
 */
using System.IO;
using BRIRETO.TT.ABD.Common.DTO.Data;
using BRIRETO.TT.ABD.Common.ImportExportServices;
using BRIRETO.TT.ABD.Common.ImportExportServices.DebugUtilities;
using BRIRETO.TT.ABD.Common.ImportExportServices.Exceptions;
using Xunit;

namespace TraceApp.Tests.Libraries
{
    public class ImportExportTests
    {
        [Fact]
        public void ExportedDataImportsBackWithTheOptionsApplied()
        {
            // The random name gives each run its own file.
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".json");
            var data = InputFileGenerator.GenerateData();
            // Only Latitude is set on the added point of interest, so the round trip is checked on
            // a value nested two levels deep.
            data.Measurements.POIs.Add(new PointOfInterest { Id = "poi-1", WorldPosition = new BRIRETO.TT.ABD.Common.DTO.Common.LatitudeLongitudeAltitude { Latitude = 46.5 } });

            new DataExporter().Export(path, data);
            var full = new DataImporter().Import(path);
            // The same file is imported a second time with IncludeProducts off. That import must
            // leave Products null but still fill Measurements.
            var withoutProducts = new DataImporter().Import(path, new DataImportExportOptions { IncludeProducts = false });

            Assert.Equal(data.Name, full.Name);
            Assert.Equal(data.Products.Count, full.Products.Count);
            Assert.Equal("Article Ref #1", full.Products[0].ArticleReference);
            Assert.Equal(46.5, full.Measurements.POIs[0].WorldPosition.Latitude);
            Assert.Null(withoutProducts.Products);
            Assert.NotNull(withoutProducts.Measurements);
        }

        [Fact]
        public void ImportRefusesMalformedAndMissingFiles()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".json");
            // The "@" is not a JSON value, so parsing fails on the first and only line, which
            // LineNumber must report as 1.
            File.WriteAllText(path, "{ \"Name\": @ }");

            var error = Assert.Throws<ImportParsingErrorException>(() => new DataImporter().Import(path));
            Assert.Equal(1, error.LineNumber);
            Assert.Throws<FileNotFoundException>(() => new DataImporter().Import(path + ".missing.json"));
            // The renamed file still has the malformed text, but this time the importer must throw
            // InvalidDataException rather than a parsing error.
            File.Move(path, path + ".txt");
            Assert.Throws<InvalidDataException>(() => new DataImporter().Import(path + ".txt"));
        }
    }
}
