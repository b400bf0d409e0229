/*
 * Turns a licence id, an installer id and any call-specific values into relative REST paths by
 * formatting one template per RestServiceType. All templates sit in the shared Calls table, and
 * the nested static classes group one method per endpoint. Each method looks up its template and
 * fills it with String.Format, so the table and the methods must agree on which placeholders
 * exist. Optional dates are written in the round-trip "o" pattern, and a null argument formats as
 * an empty string, which leaves that query value blank. The paths carry no scheme or host, so they
 * resolve only against a base address supplied elsewhere.
 */
using System;
using System.Collections.Generic;
using TraceApp.Model;

namespace TraceApp.DAL
{
    public class ApiCaller
    {
        /// <summary>
        /// Does nothing; every member of ApiCaller is static, so an instance carries no state.
        /// </summary>
        public ApiCaller()
        {

        }

        #region Call Uris

        /// <summary>
        /// Every template starts with {0} for the licence id and {1} for the installer id; higher
        /// indices are endpoint-specific, such as {2} for a tracking id or a paging limit. Looking
        /// up a RestServiceType with no entry throws KeyNotFoundException, and a template index
        /// with no matching argument makes String.Format throw FormatException, so a new service
        /// type needs both an entry here and a method that supplies each placeholder it uses.
        /// </summary>
        public static IReadOnlyDictionary<RestServiceType, string> Calls = new Dictionary<RestServiceType, string>
        {
            {RestServiceType.CONSTRUCTION_SITE_RES, "api/v1/licences/{0}/installers/{1}/sites"},
            {RestServiceType.JOB_RES, "api/v1/licences/{0}/installers/{1}/jobs" },
            {RestServiceType.FIND_PARAMETERS_RES, "api/v1/licences/{0}/installers/{1}/gps_params" },
            {RestServiceType.NEWSCANID_RES,"api/v1/licences/{0}/installers/{1}/virtual_qr?quantity={2}"},
            {RestServiceType.NOTIFICATION_RES,"api/v1/licences/{0}/installers/{1}/trackings/{2}/notifications"},
            {RestServiceType.OTHERPRODUCTS_RES,"api/v1/licences/{0}/installers/{1}/other_products?limit={2}&offset={3}&since={4}"},
            {RestServiceType.OTHERPRODUCTS_COUNT_RES, "api/v1/licences/{0}/installers/{1}/other_products/count"},
            {RestServiceType.PRODUCT_RES,"api/v1/licences/{0}/installers/{1}/products?limit={2}&offset={3}&since={4}"},
            {RestServiceType.PRODUCT_REF_RES, "api/v1/licences/{0}/installers/{1}/products/refs?limit={2}&offset={3}&since={4}"},
            {RestServiceType.QCLIST_RES, "api/v1/licences/{0}/installers/{1}/qc_list?id={2}"},
            {RestServiceType.QUALITYPICTURELIST_RES,"api/v1/licences/{0}/installers/{1}/trackings-qc"},
            {RestServiceType.QCSTEP_RES,"api/v1/licences/{0}/installers/{1}/trackings/{2}/qc-step"},
            {RestServiceType.SCAN_RES,"api/v1/licences/{0}/installers/{1}/trackings/{2}?since={3}"},
            {RestServiceType.PRODUCT_COUNT_RES, "api/v1/licences/{0}/installers/{1}/products/count?since={2}" },
            {RestServiceType.PRODUCT_REF_COUNT_RES, "api/v1/licences/{0}/installers/{1}/products/refs/count?since={2}" },
            {RestServiceType.SET_SCAN_RES, "api/v1/licences/{0}/installers/{1}/trackings" },
            {RestServiceType.GET_UPLOAD_TOKEN, "api/v1/licences/{0}/installers/{1}/picture_storage" },
            { RestServiceType.ASSET_FILTER, "api/v1/licences/{0}/installers/{1}/assets/filters" },
            { RestServiceType.POST_ASSET_AS_SEARCH, "api/v1/licences/{0}/installers/{1}/assets/search" },
            { RestServiceType.POST_ASSET_AS_FETCH, "api/v1/licences/{0}/installers/{1}/assets/fetch" },
            { RestServiceType.POST_SKETCH, "api/v1/licences/{0}/installers/{1}/sketches" },
            { RestServiceType.POST_ASBUILTDRAWING_AS_SEARCH, "api/v1/licences/{0}/installers/{1}/sketches/search" },
            { RestServiceType.POST_ASBUILTDRAWING_AS_SYNC, "api/v1/licences/{0}/installers/{1}/sketches/sync" },
            { RestServiceType.CERTIFICATES_RES, "api/v1/licences/{0}/installers/{1}/certificates" },
            { RestServiceType.SET_TORQUE_DATA_RES, "api/v1/licences/{0}/installers/{1}/trackings/{2}/torques" },
            { RestServiceType.GET_TORQUE_REFERENCE_RES, "api/v1/licences/{0}/installers/{1}/list-flanges" },
            { RestServiceType.FLOW_SEQUENCE_RES, "api/v1/licences/{0}/installers/{1}/flow-sequences"}
        };

        #region Quality Picture List
        public static class Api
        {
            /// <summary>
            /// Builds the picture_storage path from the licence and installer ids alone, with no
            /// query string.
            /// </summary>
            public static string GetUploadToken(string licenceid, string installerid)
            {
                return String.Format(Calls[RestServiceType.GET_UPLOAD_TOKEN], licenceid, installerid);
            }
        }
        #endregion

        #region Qc List
        public static class QcListCaller
        {
            /// <summary>
            /// A null idList formats as an empty string, so the path ends in "qc_list?id=" with no
            /// value; an idList of 7 gives "...qc_list?id=7".
            /// </summary>
            public static string GetQcList(string licenceid, string installerid, int? idList)
            {
                return String.Format(Calls[RestServiceType.QCLIST_RES], licenceid, installerid, idList);
            }
            public static string GetQualityPictureList(string licenceid, string installerid)
            {
                return String.Format(Calls[RestServiceType.QUALITYPICTURELIST_RES], licenceid, installerid);
            }
            public static string GetStep(string licenceid, string installerid, string assetid)
            {
                // The asset id fills the tracking segment, so asset id A1 gives
                // ".../trackings/A1/qc-step".
                return String.Format(Calls[RestServiceType.QCSTEP_RES], licenceid, installerid, assetid);
            }
        }
        #endregion

        #region Product
        /// <summary>
        /// The list methods pass limit before offset because the templates put limit at {2} and
        /// offset at {3}; swapping the arguments would swap the query values without any error.
        /// </summary>
        public static class ProductCaller
        {
            public static string GetCount(string licenceid, string installerid, DateTime? since)
            {
                // A missing since date becomes an empty string, so the query ends in "since=" with
                // no value; a present date is written in the round-trip "o" pattern, which keeps
                // fractional seconds and any zone marker that the value's Kind implies.
                string filterSince = since?.ToString("o") ?? string.Empty;

                return String.Format(Calls[RestServiceType.PRODUCT_COUNT_RES], licenceid, installerid, filterSince);
            }

            public static string GetProductRefCount(string licenceid, string installerid, DateTime? since)
            {
                string filterSince = since?.ToString("o") ?? string.Empty;

                return String.Format(Calls[RestServiceType.PRODUCT_REF_COUNT_RES], licenceid, installerid, filterSince);
            }

            public static string GetProducts(string licenceid, string installerid, int offset, int? limit, DateTime? since)
            {
                string filterSince = since?.ToString("o") ?? string.Empty;

                // Example: offset 40, limit 20 and no since give
                // "api/v1/licences/L/installers/I/products?limit=20&offset=40&since="; a null
                // limit leaves "limit=" empty in the same way.
                return String.Format(Calls[RestServiceType.PRODUCT_RES], licenceid, installerid, limit, offset, filterSince);
            }
            public static string GetOtherProducts(string licenceid, string installerid, int offset, int? limit, DateTime? since)
            {
                string filterSince = since?.ToString("o") ?? string.Empty;

                return String.Format(Calls[RestServiceType.OTHERPRODUCTS_RES], licenceid, installerid, limit, offset, filterSince);
            }

            public static string GetProductRefs(string licenceid, string installerid, int offset, int? limit, DateTime? since)
            {
                string filterSince = since?.ToString("o") ?? string.Empty;

                return String.Format(Calls[RestServiceType.PRODUCT_REF_RES], licenceid, installerid, limit, offset, filterSince);
            }
            public static string GetOtherProductCount(string licenceid, string installerid, DateTime? since)
            {
                string filterSince = since?.ToString("o") ?? string.Empty;

                return String.Format(Calls[RestServiceType.OTHERPRODUCTS_COUNT_RES], licenceid, installerid, filterSince);
            }
            public static string GetNewScanId(string licenceid, string installerid, int count)
            {
                // The count fills the quantity query value, so 5 gives
                // ".../virtual_qr?quantity=5".
                return String.Format(Calls[RestServiceType.NEWSCANID_RES], licenceid, installerid, count);
            }
        }
        #endregion

        #region Certificates REST
        public static class CertificatesCaller
        {
            public static string GetCertificates(string licenceid, string installerid)
            {
                return String.Format(Calls[RestServiceType.CERTIFICATES_RES], licenceid, installerid);
            }
        }
        #endregion

        #region Construction Site
        public static class ConstructionSiteCaller
        {
            public static string GetConstructionSites(string licenceid, string installerid)
            {
                return String.Format(Calls[RestServiceType.CONSTRUCTION_SITE_RES], licenceid, installerid);
            }
        }
        #endregion

        #region Job
        public static class JobsCaller
        {
            public static string GetJobs(string licenceid, string installerid)
            {
                return String.Format(Calls[RestServiceType.JOB_RES], licenceid, installerid);
            }
        }
        #endregion

        #region Scan
        /// <summary>
        /// Builds the torque paths: one for posting torque data under a tracking id, one for the
        /// flange reference list.
        /// </summary>
        public static class TorqueCaller
        {
            public static string SetTorqueData(string licenceid, string installerid, string scanId)
            {
                return String.Format(Calls[RestServiceType.SET_TORQUE_DATA_RES], licenceid, installerid, scanId);
            }

            public static string GetTorqueReference(string licenceid, string installerid, int offset, int? limit, DateTime? since)
            {
                return String.Format(Calls[RestServiceType.GET_TORQUE_REFERENCE_RES], licenceid, installerid);
            }
        }

        #region Scan Caller
        public static class ScanCaller
        {
            public static string GetTrackingData(string licenceid, string installerid, string id, DateTime? since)
            {
                string filterSince = since?.ToString("o") ?? string.Empty;

                // Tracking id T and no since give ".../trackings/T?since="; the id is placed into
                // the path as given.
                return String.Format(Calls[RestServiceType.SCAN_RES], licenceid, installerid, id, filterSince);
            }
            public static string SetTracking(string licenceid, string installerid)
            {
                // Returns the trackings collection path with no tracking id, unlike the
                // per-tracking path built just above.
                return String.Format(Calls[RestServiceType.SET_SCAN_RES], licenceid, installerid);
            }
        }
        #endregion
        #endregion

        #region Notification
        public static class NotificationCaller
        {
            public static string GetNotification(string licenceid, string installerid, string assetid)
            {
                // The asset id fills the tracking segment of the notifications path.
                return String.Format(Calls[RestServiceType.NOTIFICATION_RES], licenceid, installerid, assetid);
            }
        }
        #endregion

        #region FindParameters Caller
        public static class FindParametersCaller
        {
            public static string GetFindParameters(string licenceid, string installerid)
            {
                // Builds the gps_params path from the licence and installer ids alone.
                return String.Format(Calls[RestServiceType.FIND_PARAMETERS_RES], licenceid, installerid);
            }
        }
        #endregion

        #region Worksharing
        /// <summary>
        /// These methods only build the filters, search and fetch paths; the HTTP verb is chosen by
        /// whoever sends the request.
        /// </summary>
        public static class WorksharingCaller
        {
            public static string GetAssetFilterInformation(string licenceid, string installerid)
            {
                return String.Format(Calls[RestServiceType.ASSET_FILTER], licenceid, installerid);
            }

            public static string PostWorksharingSearchAssets(string licenceid, string installerid)
            {
                return String.Format(Calls[RestServiceType.POST_ASSET_AS_SEARCH], licenceid, installerid);
            }

            public static string PostWorksharingFetchAssets(string licenceid, string installerid)
            {
                return String.Format(Calls[RestServiceType.POST_ASSET_AS_FETCH], licenceid, installerid);
            }
        }
        #endregion

        #region AB Drawing

        /// <summary>
        /// The three sketch paths differ only in their last segment: sketches, sketches/search and
        /// sketches/sync.
        /// </summary>
        public static class AsBuiltDrawingCaller
        {
            public static string PostSketchFromABD(string licenceid, string installerid)
            {
                return String.Format(Calls[RestServiceType.POST_SKETCH], licenceid, installerid);
            }

            public static string PostSearchABD(string licenceid, string installerid)
            {
                return String.Format(Calls[RestServiceType.POST_ASBUILTDRAWING_AS_SEARCH], licenceid, installerid);
            }

            public static string PostSync(string licenceid, string installerid)
            {
                return String.Format(Calls[RestServiceType.POST_ASBUILTDRAWING_AS_SYNC], licenceid, installerid);
            }
        }
        #endregion

        #region Flow Sequences
        public static class FlowSequenceCaller
        {
            public static string GetFlowSequence(string licenceId, string installerId)
            {
                // Fills only the licence and installer placeholders, like the other endpoints
                // without query values.
                return String.Format(Calls[RestServiceType.FLOW_SEQUENCE_RES], licenceId, installerId);
            }
        }
        #endregion


        #endregion


    }
}
