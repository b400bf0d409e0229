using System;
using System.Collections.Generic;

namespace TraceApp.Model.RestModel
{
    /// <summary>
    /// Reply of assets/filters: the choices offered to filter the shared assets.
    /// </summary>
    public class ServerFilterInfo
    {
        public List<FilterItem> Installers { get; set; }

        public List<FilterItem> ConstructionSites { get; set; }

        public List<FilterJob> Jobs { get; set; }

        public class FilterItem
        {
            public int Id { get; set; }

            public string Name { get; set; }
        }

        public class FilterJob : FilterItem
        {
            public int? ConstructionSiteId { get; set; }
        }
    }

    /// <summary>
    /// Body of assets/search. Null criteria do not filter; dates are "yyyy-MM-dd"; UserId is the
    /// installer who first scanned the asset. Pages start at 1.
    /// </summary>
    public class AssetFilterParameters
    {
        public int? UserId { get; set; }

        public int? JobId { get; set; }

        public int? ConstructionSiteId { get; set; }

        public string BatchNumber { get; set; }

        public string DateFrom { get; set; }

        public string DateTo { get; set; }

        public int? LastAssetNo { get; set; }

        public string SketchNumber { get; set; }

        public string SketchItemNumber { get; set; }

        public string WMNumber { get; set; }

        public int PageNumber { get; set; }

        public int PerPageItems { get; set; }
    }

    /// <summary>
    /// Reply of assets/search: one page of assets and where the next page is.
    /// </summary>
    public class AssetFilterResponseData
    {
        public IEnumerable<AssetFilterAsset> Assets { get; set; }

        public AssetFilterPagination Pagination { get; set; }
    }

    /// <summary>
    /// Summary of a shared asset: its job, sketch and the state of each module.
    /// </summary>
    public class AssetFilterAsset
    {
        public string Id { get; set; }

        public string ArtRef { get; set; }

        public string JobName { get; set; }

        public int? JobId { get; set; }

        public ModuleStatus Notification { get; set; }

        public bool GPS { get; set; }

        public DateTime LastUpdated { get; set; }

        public bool NDT { get; set; }

        public int? WeldingCode { get; set; }

        public ModuleStatus QualityCheck { get; set; }

        public ModuleStatus ScanData { get; set; }

        public string SketchNumber { get; set; }

        public string SketchItemNumber { get; set; }

        public bool Has_Torque { get; set; }
    }

    /// <summary>
    /// NextPage is null on the last page; TotalAssets counts the matches over all pages.
    /// </summary>
    public class AssetFilterPagination
    {
        public int? NextPage { get; set; }

        public int TotalAssets { get; set; }
    }

    /// <summary>
    /// Body of assets/fetch: the ids of the assets to download, in full when FetchFull is set.
    /// </summary>
    public class FetchDetailedAssetParameter
    {
        public List<string> Ids { get; set; }

        public bool FetchFull { get; set; }
    }
}
