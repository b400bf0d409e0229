/*
 * Defines the product tables that share a Modified timestamp through ProductBase. GFProduct holds
 * full catalogue details with names in four languages, OtherProduct holds items from other
 * manufacturers, and GfProductRef holds only the pairing of article reference and EAN. Each table
 * is keyed by its string ArticleRef and has no JSON attributes.
 */
using Newtonsoft.Json;
using System;
using SQLite;
using TraceApp.Model.Attributes;

namespace TraceApp.Model.SQLTableModel
{
    /// <summary>
    /// ProductBase is abstract, so it never becomes a table of its own; it only adds Modified to
    /// each derived table.
    /// </summary>
    [ShouldDeleteOnAssetListCleanUp]
    public abstract class ProductBase
    {
        public DateTime Modified { get; set; }
    }

    /// <summary>
    /// The catalogue name is kept once per language in NameEn, NameFr, NameIt and NameDe.
    /// </summary>
    [ShouldCreateOnInstall]
    [ShouldDeleteOnAssetListCleanUp]
    public class GFProduct : ProductBase
    {
        [PrimaryKey]
        public string ArticleRef { get; set; }

        public bool Standard { get; set; }

        public string NameEn { get; set; }

        public string NameFr { get; set; }

        public string NameIt { get; set; }

        public string NameDe { get; set; }

        public string Material { get; set; }

        public string Dimension { get; set; }

        public string Druck { get; set; }

        public string SDR { get; set; }

        public string PictureFilename { get; set; }

        public string EAN { get; set; }
    }

    /// <summary>
    /// OtherProduct keeps free-text manufacturer and description fields instead of the catalogue
    /// detail fields.
    /// </summary>
    [ShouldCreateOnInstall]
    [ShouldDeleteOnAssetListCleanUp]
    public class OtherProduct : ProductBase
    {
        [PrimaryKey]
        public string ArticleRef { get; set; }

        public string EAN { get; set; }

        public string Manufacturer { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// GfProductRef holds only the article reference and EAN.
    /// </summary>
    [ShouldCreateOnInstall]
    [ShouldDeleteOnAssetListCleanUp]
    public class GfProductRef : ProductBase
    {
        [PrimaryKey]
        public string ArticleRef { get; set; }

        public string EAN { get; set; }
    }
}
