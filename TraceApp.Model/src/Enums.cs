using TraceApp.Model.Attributes;

namespace TraceApp.Model
{
    /// <summary>
    /// Kind of a GenericData row. Names that callers spell two ways share one value, so one scan
    /// keeps one row for the concept whichever spelling wrote it.
    /// </summary>
    public enum GenericType
    {
        IdentJob = 0,
        PtvJob = 1,
        Print = 2,
        JobId = 3,
        Jobid = JobId,
        Job = 4,
        JobName = Job,
        Jobdata = Job,
        JOB_NUMBER = Job,
        ChantierID = Job,
        SketchNumber = 5,
        Sketch = SketchNumber,
        SketchItemNumber = 6,
        SketchItem = SketchItemNumber,
        PinLocation = 7,
        Picture = 8,
        Geolocation = 9,
        TrenchDepth = 10,
        Trenchdepth = TrenchDepth,
        NDT = 11,
        NDTRef = NDT,
        NdtData = NDT,
        QualityList = 12,
        QC_LIST = QualityList,
        QCIdentifier = QualityList,
        Ean = 14,
        WP = 15,
        RuleText = 16,
        ProductInfoSimple = 17,
        Nr2 = 18,
        Nr3 = 19,
        Nr4 = 20
    }

    /// <summary>
    /// The names TraceApp.Business gives GenericType values when it reads them as GenericData kinds.
    /// The kind that holds the scan id in its text is the scanned QR text, stored as WP.
    /// </summary>
    public static class GenericDataType
    {
        public const GenericType PinLocation = GenericType.WP;
    }

    public static class DataModelTypeEnum
    {
        public const GenericType Picture = GenericType.Picture;
    }

    public enum ManufacturerType
    {
        Gf = 0,
        GF = Gf,
        Other = 1,
        Internal = 2,
        OPEL = 3
    }

    /// <summary>
    /// State of a weld. Welds done with a machine (automatic over the air: 600-603, butt fusion
    /// over CNC: 610-613) are the ones whose serial number names a welding machine. The welding
    /// screens record and look up a running weld under their own names (Weld, Created, IN_PROGRESS,
    /// PROTOCOLED), the same states the welding service and WorkView read.
    /// </summary>
    public enum WeldingStatus
    {
        ManualExecuting = 620,
        Pending = ManualExecuting,
        InProgress = ManualExecuting,
        ManualExecuted = 621,
        ManualReported = 622,
        ManualCanceled = 623,
        AutomaticExecuting = 600,
        PrecommissionedAir = AutomaticExecuting,
        AutomaticExecuted = 601,
        WELDING_AIR_RECEIVED_PROTOCOL_SUCCEED = AutomaticExecuted,
        AutomaticReported = 602,
        AutomaticCanceled = 603,
        WELDING_AIR_RECEIVED_PROTOCOL_ERROR = AutomaticCanceled,
        ButtFusionExecuting = 610,
        PrecommissionedCNC = ButtFusionExecuting,
        ButtFusionExecuted = 611,
        WELDING_CNC_RECEIVED_PROTOCOL_SUCCEED = ButtFusionExecuted,
        ButtFusionReported = 612,
        ButtFusionCanceled = 613,
        WELDING_CNC_RECEIVED_PROTOCOL_ERROR = ButtFusionCanceled,
        Weld = AutomaticExecuting,
        Created = AutomaticExecuting,
        Ended = 3,
        IN_PROGRESS = ButtFusionExecuting,
        ENDED = 5,
        SUCCESS = 6,
        FAILED = 7,
        INVALID = 8,
        PROTOCOLED = ManualExecuting,
        BEGIN = 10,
        RESUME = 11,
        PAUSE = 12,
        NEXT_PASS = 13,
        WELDING_IN_PROGRESS = 20,
        WELDING_SUCCESS = 21,
        WELDING_FAILED = 22,
        WELDING_TIMEOUT = 23,
        ELECTROFUSION_IN_PROGESS = 30,
        ELECTROFUSION_SUCCESS = 31,
        ELECTROFUSION_FAILED = 32,
        ELECTROFUSION_TIMEOUT = 33,
        ELECTROFUSION_FINISH = 34,
        ELECTROFUSION_FORCED_FINISH = 35,
        TORQUE_IN_PROGRESS = 40,
        TORQUE_SUCCESS = 41,
        TORQUE_FAILED = 42,
        TORQUE_FINISH = 43,
        TORQUE_FORCED_FINISH = 44,
        ZERO_TORQUE_TIMEOUT = 45,
        SCAN_FAILED_TIMEOUT = 50
    }

    public enum GpsMeasurementType
    {
        Manual = 0,
        Mobile = 1,
        GnssRtk = 2,
        Trenchdepth = 3,
        GnssRtkMock = 7,
        // The measurement screen's names for the sources the geo-position screen hands it.
        Current = Mobile,
        Current_High_Accuracy = GnssRtk,
        Current_Test = GnssRtkMock,
        Gnss = GnssRtk,
        LeicaGPSIntegration = GnssRtkMock,
        Invalid = -1,
        BeginSession = 8,
        StartMeasurement = 9
    }

    public enum QualityCheckStatus
    {
        ToCheck = 0,
        Pending = ToCheck,
        QualityCheckStatusToCheck = ToCheck,
        Approved = 1,
        OK = Approved,
        QualityCheckStatusApproved = Approved,
        NotApproved = 2,
        Rejected = NotApproved,
        NOK = NotApproved,
        QualityCheckStatusNotApproved = NotApproved,
        Updated = 3,
        QualityCheckStatusUpdated = Updated,
        PHOTO_OK = ToCheck,
        PHOTO_W_MODIFY = Updated,
        NA = 4
    }

    public enum NotificationFrequency
    {
        None = 0,
        Once = 1,
        Daily = 2,
        Weekly = 3,
        Monthly = 4,
        Year = 5,
        Continuation = 6
    }

    public enum NotificationStatus
    {
        UpToDate = 0,
        Updated = 1,
        InProgress = 2,
        Closed = 3,
        NOTIF_CREATED = 4,
        NOTIF_REGISTERED = 5
    }

    /// <summary>
    /// State of one module of an asset, as its badge shows it.
    /// </summary>
    public enum ModuleStatus
    {
        None = 0,
        Todo = None,
        Grey = None,
        InProgress = 1,
        Orange = InProgress,
        PictureTaken = InProgress,
        Completed = 2,
        Done = Completed,
        NotApplicable = Completed,
        Approved = 3,
        Green = Approved,
        UpToSpec = Approved,
        Failed = 4,
        Red = Failed,
        NotUpToSpec = Failed
    }

    /// <summary>
    /// App languages; each name is also the culture name the app sets.
    /// </summary>
    public enum Lang
    {
        [Description("English")]
        EN = 0,
        [Description("Français")]
        FR = 1,
        [Description("Deutsch")]
        DE = 2,
        [Description("English (PS)")]
        ENPS = 3
    }

    public enum RestSerializationType
    {
        JSON = 0,
        XML = 1,
        TEXT = 2,
        CamelCaseJson = 3
    }

    public enum RestServiceType
    {
        CONSTRUCTION_SITE_RES,
        JOB_RES,
        FIND_PARAMETERS_RES,
        NEWSCANID_RES,
        NOTIFICATION_RES,
        OTHERPRODUCTS_RES,
        OTHERPRODUCTS_COUNT_RES,
        PRODUCT_RES,
        PRODUCT_REF_RES,
        QCLIST_RES,
        QUALITYPICTURELIST_RES,
        QCSTEP_RES,
        SCAN_RES,
        PRODUCT_COUNT_RES,
        PRODUCT_REF_COUNT_RES,
        SET_SCAN_RES,
        GET_UPLOAD_TOKEN,
        ASSET_FILTER,
        POST_ASSET_AS_SEARCH,
        POST_ASSET_AS_FETCH,
        POST_SKETCH,
        POST_ASBUILTDRAWING_AS_SEARCH,
        POST_ASBUILTDRAWING_AS_SYNC,
        CERTIFICATES_RES,
        SET_TORQUE_DATA_RES,
        GET_TORQUE_REFERENCE_RES,
        FLOW_SEQUENCE_RES,
        Flows = FLOW_SEQUENCE_RES
    }
}
