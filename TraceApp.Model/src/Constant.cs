/*
 * Holds the program's shared constant strings and numbers, grouped into nested static classes by
 * area: patterns for scanned codes, key strings, navigation parameter names, picture file names,
 * OAuth endpoints, limits and welding status values. Most members are fixed values. Two are
 * computed: OAuth.host reads an environment variable, and Regex.Group.Extract_qrInfo builds its
 * pattern by interpolation on each read. A few members are static properties or plain static
 * fields rather than const, and the plain fields can be reassigned at run time by any code.
 */
using System;

namespace TraceApp.Model
{
    public static class Constant
    {
        public const string DATABASE_NAME = "Database.db3";
        public const double DISABBLE_OPACITY = 0.25;

        /// <summary>
        /// Expression-bodied property, not a const: it returns the same literal on every read, but
        /// it cannot be used where a compile-time constant is required, such as a switch case label
        /// or an attribute argument.
        /// </summary>
        public static string WEB_URL_BASE => "UrlBase";

        public const string ACCOUNT_CREDENTIAL = "Credential";
        public const string LOGIN = "Login";
        public const string TOKEN = "Token";
        public const string PASSWORD = "PassWord";
        public const string CUSTOMER = "Customer";
        public const string INSTALLER = "Installer";
        public const string USER_PROPERTY = "UserProperty";
        public const string SCAN_PROPERTY = "ScanProperty";
        public const string LAST_JOBNAME = "LastJobName";
        public const string CURRENT_LANG = "CurrentLang";
        public const string OFFLINE = "OFFLine";
        public const string BYPASS_LOGIN = "BypassLogin";

        public const string GPS_PARAMETER_D1 = "GpsFindD1";
        public const string GPS_PARAMETER_D2 = "GpsFindD2";
        public const string GPS_PARAMETER_D3 = "GpsFindD3";
        public const string GPS_PARAMETER_TXT_GRAY = "GpsFindTxtGray";
        public const string GPS_PARAMETER_TXT_ACTIVE = "GpsFindTxtActive";

        /// <summary>
        /// DEMO_INFO_URL, EULA_URL and HELP_PATH are writable static fields rather than const or
        /// readonly, so any code can reassign them at run time, and every later reader sees the new
        /// value.
        /// </summary>
        public static string DEMO_INFO_URL = "https://tts-eu.vendor.example/demo";
        public static string EULA_URL = "https://www.vendor.example/com/en.html";
        public static string HELP_PATH = "/welding/softwares";

        public const string EmptyValue = "----";
        /// <summary>
        /// Composite format with two slots, e.g. string.Format(AssetsNum, 3, 10) gives "3/10".
        /// </summary>
        public const string AssetsNum = "{0}/{1}";

        public const string BULK_DOWNLOAD_COMPLETED = "BulkDownloadCompleted";
        public const string DATABASE_PRELOAD_COMPLETED = "DatabasePreloadCompleted";
        public const string SELECTED_JOB = "SelectedJob";

        public const int NB_LINK_PRODUCT = 4;
        public const int NB_QUALITY_DATA = 200;
        public const int RETRY_INTERNAL_SERVER_ERROR = 1;

        public const double FIND_D4 = 0.04;
        public const double FIND_D3 = 0.01;

        public static class DecoderType
        {
            public const string TRACEABILITY_ISO = "TRACEABILITY_ISO";
            public const string TRACEABILITY_NEWISO = "TRACEABILITY_NEWISO";
            public const string TRACEABILITY_NEWISO2 = "TRACEABILITY_NEWISO2";
            public const string TRACEABILITY_ASTM = "TRACEABILITY_ASTM";
        }

        /// <summary>
        /// Inside Constant, the simple name Regex means this nested class, so code added here that
        /// needs the regex engine must write System.Text.RegularExpressions.Regex in full. Patterns
        /// wrapped in ^...$ must match the whole input, while PARAM, GET_DIGIT and the
        /// GroupDataMatrix patterns can match inside a longer string.
        /// </summary>
        public static class Regex
        {
            /// <summary>
            /// Exactly 27 or exactly 40 digits. A 26-digit code fails here but passes REGEX_ISO,
            /// and a 40-digit code passes both, so these two patterns alone cannot tell a 40-digit
            /// code's type.
            /// </summary>
            public const string REGEX_NEWISO = @"^\d{27}$|^\d{40}$";
            public const string REGEX_ISO = @"^\d{26}$|^\d{40}$";
            /// <summary>
            /// Exactly 16 word characters (letters, digits or underscore); any other length fails.
            /// </summary>
            public const string REGEX_ASTM = @"^\w{16}$";

            /// <summary>
            /// Case-insensitive between (?i) and (?-i). It accepts zero to 16 characters from the
            /// class, so an empty input matches while 17 characters fail.
            /// </summary>
            public const string QR_JOB = @"^(?i)[a-z0-9-_ ]{0,16}(?-i)$";
            /// <summary>
            /// One or more word characters or @. A space, dot or hyphen anywhere rejects the whole
            /// input; QR_SCAN uses the identical pattern.
            /// </summary>
            public const string QR_LOGIN = @"^[\w@]+$";
            public const string QR_SCAN = @"^[\w@]+$";
            /// <summary>
            /// Finds one query parameter after ? or &amp;: group 1 is the key=value pair, group 2
            /// the key and group 3 the value, which may be empty and stops at &amp;, = or #. For
            /// example, "?a=1&amp;b=" yields (a, 1) and then (b, empty).
            /// </summary>
            public const string PARAM = @"[\?&](([^&=]+)=([^&=#]*))";
            /// <summary>
            /// Skips leading non-digits, captures the first run of digits in group 1 and lets .*
            /// take the rest; e.g. "AB123C4" gives "123", and an input with no digits still matches
            /// with group 1 empty.
            /// </summary>
            public const string GET_DIGIT = @"[^\d]*([\d]*).*";
            /// <summary>
            /// One or more characters drawn only from digits, *, # and +.
            /// </summary>
            public const string WLM_SN = @"^[0-9*#+]+$";

            public const string PrintOutDate = "Print out date: {0}";
            public const string SerialNumber = "Serial Number: {0}";

            /// <summary>
            /// The header has four comma-separated columns and CSVFileFusionDataValues has four
            /// matching slots, so the two counts must change together.
            /// </summary>
            public const string CSVFileFusionDataHeader = "Fusion Number:,Welding Date/Time:,Job Number:,Operator Identity:";
            public const string CSVFileFusionDataValues = "{0},{1},{2},{3}";
            /// <summary>
            /// All seven labels share {0}, so a single argument numbers every label, e.g.
            /// string.Format(CSVFileHeader2, 2) puts 2 into each one; CSVFileValues2 has the
            /// matching seven slots.
            /// </summary>
            public const string CSVFileHeader2 = "Lenght {0}:,Manufacturer {0}:,Compenent Type {0}:,Dimension {0},Batch No {0}:,SDR {0}:,Material S {0}:";
            public const string CSVFileValues2 = "{0},{1},{2},{3},{4},{5},{6}";

            /// <summary>
            /// These are the named capture groups of Extract_qrInfo. Reading a match through them,
            /// e.g. match.Groups[Group.BatFlag], keeps the lookups in step with the pattern.
            /// </summary>
            public static class Group
            {
                public const string IdFlag = "Id";
                public const string ArtFlag = "Art";
                public const string Tr1Flag = "Tr1";
                public const string Tr2Flag = "Tr2";
                public const string BatFlag = "Bat";
                public const string Fu1Flag = "Fu1";
                public const string Tr3Flag = "Tr3";
                public const string Tr4Flag = "Tr4";
                public const string Fu2Flag = "Fu2";

                public static string Extract_qrInfo => $"^(?i)http:\\/\\/(?-i).+\\?(?i)(?<{IdFlag}>[A-Z0-9]{{17}})(?-i)&ART=(?<{ArtFlag}>.+)&TR1=(?<{Tr1Flag}>[a-zA-Z0-9]{{0,9}}|)&TR2=(?<{Tr2Flag}>[a-zA-Z0-9]{{0,10}}|)&BAT=(?<{BatFlag}>[a-zA-Z0-9]{{6}}|)&FU1=(?<{Fu1Flag}>[a-zA-Z0-9]{{24}}|)&TR3=(?<{Tr3Flag}>[a-zA-Z0-9]{{9}}|)&TR4=(?<{Tr4Flag}>[a-zA-Z0-9]{{10}}|)&FU2=(?<{Fu2Flag}>[a-zA-Z0-9]{{24}}|)$";
            }

            public static class GroupDataMatrix
            {
                public const string IdFlag = "21";
                public const string ArtFlag = "01";
                public const string BatFlag = "10";

                public const string Tr1Flag = "TR1";
                public const string Tr2Flag = "TR2";
                public const string Fu1Flag = "FU1";
                public const string Tr3Flag = "TR3";
                public const string Tr4Flag = "TR4";
                public const string Fu2Flag = "FU2";

                public const string URLNoDomain = @"(?<!\/)(?<!:)\/(?=\d).*";
                public const string URLRemoveCharacters = @"[\/?=&]|[\/?=&](.*)";
                public const string URLSplitKeyValue = @"\|(\w+]{0,})\|(\w+]*?)";
            }
        }

        public static class Torque
        {
            public const string NM_TOOL_PICTURE_FILENAME = "NMToolPicture";
            public const string NM_LAST_TOOL_PICTURE_FILENAME = "NMLastToolPicture";
            public const string NM_SELECTED_DEVICE = "NMSelectedDevice";
            public const string NM_TORQUE_TARGET = "TorqueTarget";
            public const string NM_MEASUREMENTS = "NMMeasurements";
            public const string NM_SELECTED_BOLT = "SelectedBolt";
            public const string NM_IS_TORQUED = "NMIsTorqued";
            public const string NM_IS_TORQUING = "NMIsTorquing";
            public const string NM_TOOL = "NMTool";
            public const string NM_LAST_TOOL = "NMLastTool";
            public const string NM_TOOL_PIC_URI = "NMToolPictureUri";
            /// <summary>
            /// Takes two arguments, e.g. string.Format(NM_FILENAME_TEMPLATE, "A1", 2) gives
            /// "A1_2_tool.jpg".
            /// </summary>
            public const string NM_FILENAME_TEMPLATE = "{0}_{1}_tool.jpg";
            public const string NM_FROM_HISTORY = "FromHistory";
            public const string NM_TORQUE_ASSEMBLY = "NMTorqueAssembly";
        }

        public static class Picture
        {
            public const int Compression = 70;
            public const int MaxWidth = 1920;
            public const string FolderStorage = "Pictures";
            /// <summary>
            /// FilenameFormat and PictureRefFormat take two arguments and the other two formats
            /// take one; e.g. FilenameFormat with "job7" and 3 gives "job7_picture_3.jpg", and
            /// PictureRefFormat with 12 and 4 gives "qa_12_4.jpg".
            /// </summary>
            public const string FilenameFormat = "{0}_picture_{1}.jpg";
            public const string FilenameNotificationFormat = "{0}_notification.jpg";
            public const string FilenameProductFormat = "{0}_assets.jpg";
            public const string PictureRefFormat = "qa_{0}_{1}.jpg";
            public const string NoPicture = "TraceApp.Assets.no_image.png";
            public const string NoPictureSvg = "TraceApp.Assets.VectorImages.no_photography.svg";
            public const int MinStepId = 1;
            public const int MaxStepId = 5;
        }

        public static class Header
        {
            public const string ACCEPT = "Accept";
            public const string JSON = "application/json";
        }

        public static class NavigationParameterName
        {
            public const string LOGIN = "Login";

            public const string LOGOUT = "Logout";

            public const string PREVIOUS_PAGE = "PreviousPage";

            public const string SCANJOB = "ScanJob";

            public const string EAN = "EAN";

            public const string NEW_VIRTUAL_QR = "NewVirtualQR";

            public const string TRACEABILITY = "Tracability";

            public const string SCAN_CODE = "ScanCode";

            public const string SCANID = "ScanId";

            public const string QRCODE = "QRCode";

            public const string GPS_SOURCE = "GpsSource";

            public const string FUSION_CODE = "FusionCode";

            public const string WITH_EAN = "WithEan";

            public const string WITH_TRACEABILITY = "WithTraceability";

            public const string LOGINDATA = "LoginData";

            public const string SELECTED_LOGINDATA = "SelectedLoginData";

            public const string ENTRY_POINT = "EntryPoint";

            public const string LOGGED_IN = "LoggedIn";

            public const string SCANNED_FROM_ABD_ASSET = "ScannedFromAbdAsset";

            public const string SEARCH_ABD = "SearchAbd";
            public const string ABD_ITEM = "AbdItem";
            public const string ABD_SKETCH = "AbdSktech";
            public const string ADD_ABD_ITEMS = "AddAbdItems";
            public const string FIND_MODULE_ABD = "FindModuleABD";
            public const string ABD_OUTPUT = "AbdOutput";

            public const string NEW_SCAN = "NEW_SCAN";

            public const string OPEN_ABD = "OPEN_ABD";

            public const string ABD_ADDED = "ABD_ADDED";

            public const string NOTIFICATION = "Notification";

            public const string OPEN_SETTING = "OPEN_SETTING";

            public const string PRODUCTS = "PRODUCTS";

            public const string NAVIGATE_TO_MODEL_AFTER = "NAVIGATE_TO_MODEL_AFTER";

            public const string BEGIN_FLOW_SEQUENCE = "BEGIN_FLOW_SEQUENCE";

            public const string SYNC_ABD = "SYNC_ABD";
            public const string TARGET_POSITION = "TARGET_POSITION";
        }

        public static class Presentation
        {
            public const string BADGE_OK = "TraceApp.Assets.pastille_ok.png";
            public const string BADGE_EXPIRE = "TraceApp.Assets.pastille_exclamation_mark.png";
        }

        public static class Limit
        {
            public const int Product = 100;
            public const int Tracking = 10;
            public const int ProductScan = 15;
            public const int ProductRef = 15000;
            public const int OtherProduct = 100;
            public const int QualityData = 20;
            public const int MaxScanAfterWorkSharing = 200;
        }

        public static class OAuth
        {
            public const string ClientId = "YOUR_CLIENT_ID";
            public const string ClientSecret = "YOUR_CLIENT_SECRET";
            /// <summary>
            /// Set once during type initialization: the TRACEAPP_OAUTH_HOST environment variable if
            /// it is set, otherwise the fixed default. Because the field is readonly, later changes
            /// to the variable have no effect.
            /// </summary>
            public static readonly string host = Environment.GetEnvironmentVariable("TRACEAPP_OAUTH_HOST") ?? "https://oauth-tts.vendor.example";
            public const string RedirectUrl = "com.vendor.traceapp:/oauth2redirect";

            /// <summary>
            /// These paths start with / and carry no host; LoginDataURL already includes the query
            /// string group=0.
            /// </summary>
            public const string AuthorizeUrl = "/oauth/authorize";
            public const string AccessTokenUrl = "/oauth/token";
            public const string LogoutUrl = "/authx/logout";
            public const string InvalidateTokenURL = "/authx/oauth/logout";
            public const string Scope = "";
            public const string LoginDataURL = "/api/v1/login-related-data?group=0";
            public const string ApiVersionURL = "/api/v1";
            public const string UserInfoURL = "/api/v1/me";

            public const string TokenKey = "Authorized";
            public const string RefreshTokenKey = "refresh_token";
            public const string TokenType = "Bearer";
        }

        public static class Welding
        {
            public const string STATUS = "Status";
            public const string FILE = "File";
            public const string UNITARYID = "UnitaryID";
            public const string TITLEID = "titleID";

            public static class Certificates
            {
                public const string BUTT = "butt";
                public const string ELECTRO = "electro";
                public const string SOCKET = "socket";
                public const string CUSTOM = "custom";
            }

            public static class Status
            {
                public const string WELDING = "WELDING";
                public const string PROTOCOL = "PROTOCOL";
                public const string WELDINGCNC = "WELDINGCNC";
                public const string PROTOCOLCNC = "PROTOCOLCNC";
                public const string ERROR = "ERROR";
                public const string ERRORCNC = "ERRORCNC";
            }
        }
    }
}
