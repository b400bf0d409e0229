using System;

namespace TraceApp.Model.SQLTableModel
{
    /// <summary>
    /// A flow of pages on an asset. Flags, so an asset can hold the set of its flows; the pages of
    /// one flow carry its key under the name each page gives it.
    /// </summary>
    [Flags]
    public enum FlowKey
    {
        None = 0,
        JobData = 1,
        Job = JobData,
        QualityCheck = 2,
        QualityCheckView = QualityCheck,
        QCFlow = QualityCheck,
        Cmm = QualityCheck,
        FLOW_QUALITY_CHECK = QualityCheck,
        FlowClearance = QualityCheck,
        LotCapsStep = QualityCheck,
        FlowPictureRef = QualityCheck,
        Welding = 4,
        WeldingView = Welding,
        WELDING_JOURNEY = Welding,
        WeldingBuserInit = Welding,
        WeldingButtFusion = Welding,
        WeldingManual = Welding,
        MANUAL_WELD = Welding,
        GeoPosition = 8,
        Geoposition = GeoPosition,
        GPS_MEASUREMENT = GeoPosition,
        GpsMeasurementKey = GeoPosition,
        Position = GeoPosition,
        FindPosition = GeoPosition,
        ArrivalManualUrl = GeoPosition,
        Notification = 16,
        Notify = Notification,
        NotificationFlow = Notification,
        PN_60 = Notification,
        Torque = 32,
        Info = Torque,
        NMBolt = Torque,
        NMOverview = Torque,
        NMToolPicture = Torque,
        Unknown = Torque,
        AssetDocument = 64,
        FLOW_ASSET_LIST = AssetDocument,
        Ndt = 128,
        NDT = Ndt,
        LinkProduct = 256,
        Standard = JobData | QualityCheck | Welding | GeoPosition | Notification | Torque | AssetDocument | Ndt
    }

    public enum FlowSequenceType
    {
        Required = 0,
        Optional = 1
    }
}
