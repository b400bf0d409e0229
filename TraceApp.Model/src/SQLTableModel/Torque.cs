/*
 * Stores a torque job on a flange joint: the asset, the side, the flange, adaptor and gasket
 * references, and the torque target and range. It owns its measurement sessions through
 * Measurement.TorqueId. The extension library's cascade loads and saves those sessions with it,
 * and they are serialized nested under "measurements". The local Id and the Synced flag stay out
 * of JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;
using TraceApp.Model.Attributes;

namespace TraceApp.Model.SQLTableModel
{
    [ShouldCreateOnInstall]
    [ShouldDeleteOnAssetListCleanUp]
    public class Torque
    {
        /// <summary>
        /// SQLite assigns this id on insert; the server never sees it, because it is ignored in
        /// JSON.
        /// </summary>
        [PrimaryKey,AutoIncrement]
        [JsonIgnore]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "asset_id")]
        public string AssetId { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "side")]
        public string Side { get; set; }

        /// <summary>
        /// The flange, adaptor and gasket are referenced by article-reference strings with no
        /// ForeignKey attribute, so they are matched to Flange, Adaptor and Gasket rows by value
        /// only.
        /// </summary>
        [JsonProperty(PropertyName = "flange_id")]
        public string FlangeArticleRef { get; set; }

        [JsonProperty(PropertyName = "adaptor_id")]
        public string FlangeAdaptorArticleRef { get; set; }

        [JsonProperty(PropertyName = "gasket_id")]
        public string GasketArticleRef { get; set; }

        [JsonProperty(PropertyName = "gasket_type")]
        public string GasketType { get; set; }

        [JsonProperty(PropertyName = "greased_bolt")]
        public bool GreasedBolt { get; set; }

        [JsonProperty(PropertyName = "licence_id")]
        public int LicenceId { get; set; }

        /// <summary>
        /// TorqueTarget is the aimed value and TorqueRange the allowed spread around it, both as
        /// doubles.
        /// </summary>
        [JsonProperty(PropertyName = "torque_range")]
        public double TorqueRange { get; set; }

        [JsonProperty(PropertyName = "torque_target")]
        public double TorqueTarget { get; set; }

        /// <summary>
        /// CascadeOperation.All makes WithChildren calls insert, update, read and delete the
        /// measurements together with this row. A null list is sent as null in JSON.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty(PropertyName = "measurements")]
        public List<Measurement> Measurements { get; set; }

        // Is the set synced with the remote server.
        [JsonIgnore]
        public bool Synced { get; set; }
    }
}
