using BRIRETO.TT.ABD.Common.DTO;
using BRIRETO.TT.ABD.Common.DTO.Data;
using Newtonsoft.Json;

namespace BRIRETO.TT.ABD.Common.ImportExportServices
{
    public class DataImportExportOptions
    {
        /// <summary>
        /// Use this setting to override serialization of an object during export.
        /// </summary>
        public delegate string ExportSerializationDelegate(Data info);

        /// <summary>
        /// Use this setting to override deserialization of an object during import.
        /// </summary>
        public delegate Data ImportDeserializationDelegate(string info);

        private ExportSerializationDelegate _ExportSerialization;

        private ImportDeserializationDelegate _ImportDeserialization;

        /// <summary>
        /// Override this setting to change default serialization the <see cref="Data"/> to the exported file.
        /// </summary>
        public ExportSerializationDelegate ExportSerialization 
        {
            get
            {
                if(_ExportSerialization == null)
                {
                    return x => JsonConvert.SerializeObject(x, DefaultJsonSettings);
                }

                return _ExportSerialization;
            } 
            set
            {
                _ExportSerialization = value;
            }
        }

        /// <summary>
        /// Override this setting to change default deserialization from the importation file to the <see cref="Data"/>.
        /// </summary>
        public ImportDeserializationDelegate ImportDeserialization
        {
            get
            {
                if(_ImportDeserialization == null)
                {
                    return x => JsonConvert.DeserializeObject<Data>(x, DefaultJsonSettings);
                }

                return _ImportDeserialization;
            }
            set
            {
                _ImportDeserialization = value;
            }
        }

        /// <summary>
        /// Return a list of <see cref="Asset"/>
        /// </summary>
        public bool IncludeAssets { get; set; } = true;

        /// <summary>
        /// Return Measurements as <see cref="Measurements"/>
        /// </summary>
        public bool IncludeMeasurements { get; set; } = true;

        /// <summary>
        /// Return a list of <see cref="Product"/>
        /// </summary>
        public bool IncludeProducts { get; set; } = true;

        static JsonSerializerSettings DefaultJsonSettings = new JsonSerializerSettings()
        {
            TypeNameHandling = TypeNameHandling.Auto,
            MissingMemberHandling = MissingMemberHandling.Error,
            MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead,
        };
    }
}
