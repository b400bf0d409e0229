/*
 * Builds a fixed sample Data with five products and five assets, for use as a test input file.
 * GenerateInputTestFile calls GenerateJson, which serializes what GenerateData returns, so the
 * three methods form one chain from object to JSON text to file. Serialization here uses
 * Json.NET's default settings, not the delegates or settings held by DataImportExportOptions.
 */
using BRIRETO.TT.ABD.Common.DTO;
using BRIRETO.TT.ABD.Common.DTO.Data;
using Newtonsoft.Json;

namespace BRIRETO.TT.ABD.Common.ImportExportServices.DebugUtilities
{
    public class InputFileGenerator
    {
        /// <summary>
        /// Creates the file at filePath, or overwrites it if it exists, with the generated JSON.
        /// The path's extension is not checked here, but DataImporter.Import(string) only accepts
        /// paths ending in ".json", so use that extension if the file is to be read back through
        /// it.
        /// </summary>
        public static void GenerateInputTestFile(string filePath)
        {
            string jsonString = GenerateJson();
            System.IO.File.WriteAllText(filePath, jsonString);
        }

        public static string GenerateJson()
        {
            // Default Json.NET settings use TypeNameHandling.None, so no $type entries are
            // written; the output holds only plain property values.
            return JsonConvert.SerializeObject(GenerateData());
        }

        /// <summary>
        /// Returns a new instance on each call, so callers may change the result without affecting
        /// later calls. Measurements is not set here and keeps whatever default Data gives it.
        /// </summary>
        public static Data GenerateData()
        {
            return new Data
            {
                Name = "Input test file",
                Products = new System.Collections.Generic.List<Product> {
                    new Product
                    {
                        // Product ids run from product-1 to product-5, and the assets below refer
                        // to them through ProductId.
                        Id = "product-1",
                        Description = "This is a short description for product 1",
                        Name = "Product #1",
                        ArticleReference = "Article Ref #1"
                    },
                    new Product
                    {
                        Id = "product-2",
                        Description = "This is a short description for product 2",
                        Name = "Product #2",
                        ArticleReference = "Article Ref #2"
                    },
                    new Product
                    {
                        Id = "product-3",
                        Description = "This is a short description for product 3",
                        Name = "Product #3",
                        ArticleReference = "Article Ref #3"
                    },
                    new Product
                    {
                        Id = "product-4",
                        Description = "This is a short description for product 4",
                        Name = "Product #4",
                        ArticleReference = "Article Ref #4"
                    },
                    new Product
                    {
                        Id = "product-5",
                        Description = "This is a short description for product 5",
                        Name = "Product #5",
                        ArticleReference = "Article Ref #5"
                    }
                },
                Assets = new System.Collections.Generic.List<Asset> {
                    new Asset
                    {
                        // Each asset-n points to product-n. asset-4 sets ImageFileName to an empty
                        // string while asset-5 leaves it unset, so the sample holds both forms.
                        Id = "asset-1",
                        JobName = "Asset Job Name #1",
                        SketchItemNumber = "1",
                        SketchNumber = "sketch nb asset 1",
                        ProductId = "product-1",
                        ImageFileName = "asset_1804"
                    },
                    new Asset
                    {
                        Id = "asset-2",
                        JobName = "Asset Job Name #2",
                        SketchItemNumber = "8",
                        SketchNumber = "sketch nb asset 1",
                        ProductId = "product-2",
                        ImageFileName = "asset_587"
                    },
                    new Asset
                    {
                        Id = "asset-3",
                        JobName = "Asset Job Name #3",
                        SketchItemNumber = "16",
                        SketchNumber = "sketch nb asset 3",
                        ProductId = "product-3",
                        ImageFileName = "asset_586"
                    },
                    new Asset
                    {
                        Id = "asset-4",
                        JobName = "Asset Job Name #4",
                        SketchItemNumber = "22",
                        SketchNumber = "sketch nb asset 4",
                        ProductId = "product-4",
                        ImageFileName = ""
                    },
                    new Asset
                    {
                        Id = "asset-5",
                        JobName = "Asset Job Name #5",
                        SketchItemNumber = "4",
                        SketchNumber = "sketch nb asset 5",
                        ProductId = "product-5"
                    }
                }
            };
        }
    }
}
