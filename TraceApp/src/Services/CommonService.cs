/*
 * Parses scanned codes into ScanProperty values and classifies them. ExtractScanInfo runs the
 * private parser, then compares the parsed Id with the ScanProperty stored under "ScanProperty" in
 * the UI service to label the scan NotFound, Reference or Success. GetDecoderType picks a decoder
 * name from the shape of a reference string.
 */
using System;
using System.Text.RegularExpressions;
using TraceApp.Model;
using TraceApp.Services.Interfaces;

namespace TraceApp.Services
{
    public class CommonService : ICommonService
    {
        private readonly IUiService _uiservice;

        public CommonService(IUiService uiService)
        {
            _uiservice = uiService ?? throw new ArgumentNullException(nameof(uiService));
        }

        public ScanInfoModel ExtractScanInfo(string scanCode)
        {
            var scanResult = ExtractInfo(scanCode);

            // A null parse or an empty Id gives NotFound, and the possibly null parse result is
            // still passed along.
            if (string.IsNullOrEmpty(scanResult?.Id)) return new ScanInfoModel(ScanResult.NotFound, scanResult);
        
            var referenceId = _uiservice.GetProperty<ScanProperty>("ScanProperty");

            // With no stored reference, null?.Id is null and cannot equal the non-empty scanned
            // Id, so the result is Success.
            if (referenceId?.Id == scanResult.Id) return new ScanInfoModel(ScanResult.Reference, scanResult, referenceId);

            return new ScanInfoModel(ScanResult.Success, scanResult, referenceId);
        }

        public string GetDecoderType(string stringRef)
        {
            // Checks run in order: 26 digits gives ISO, 16 word characters gives ASTM, 27 digits
            // gives ISO, a "~0" prefix gives NEWISO2, and anything else throws. A 40-digit string
            // matches the first test. A 16-digit string is ASTM.
            var regexIso1 = new Regex("^\\d{26}$|^\\d{40}$");
            var regexIso2 = new Regex("^\\d{27}$|^\\d{40}$");
            var regexAstm = new Regex("^\\w{16}$");
            var newIso2 = stringRef?.StartsWith("~0") == true;
            var exp = new InvalidOperationException("Can't defined a decoderType");

            // Null or empty input throws the same exception as an unrecognised format.
            if (string.IsNullOrEmpty(stringRef)) throw exp;

            if (regexIso1.IsMatch(stringRef))
                return "TRACEABILITY_ISO";

            if (regexAstm.IsMatch(stringRef)) return "TRACEABILITY_ASTM"; // ASTM 0123456789ABCDEF

            if (regexIso2.IsMatch(stringRef)) return "TRACEABILITY_ISO";

            if (newIso2) return "TRACEABILITY_NEWISO2";

            throw exp;
        }

        private ScanProperty ExtractInfo(string scanText)
        {
            // Codes containing "&ART=" are read by the named-group pattern. All other codes go
            // through the path-segment parser below.
            if (scanText.Contains("&ART="))
            {
                var extractQrinfo = new Regex(Constant.Regex.Group.Extract_qrInfo);
                var match = extractQrinfo.Match(scanText);

                if (match.Success)
                    return new ScanProperty
                    {
                        Id = match.Groups["Id"].Value,
                        Art = match.Groups["Art"].Value,
                        Tr1 = match.Groups["Tr1"].Value,
                        Tr2 = match.Groups["Tr2"].Value,
                        Bat = match.Groups["Bat"].Value,
                        Fu1 = match.Groups["Fu1"].Value,
                        Tr3 = match.Groups["Tr3"].Value,
                        Tr4 = match.Groups["Tr4"].Value,
                        Fu2 = match.Groups["Fu2"].Value,
                        QR = scanText
                    };
                // A code with "&ART=" that fails the pattern returns null without trying the path
                // format.
                return null;
            }

            var rmattest = Regex.Match(scanText, @"(?<!\/)(?<!:)\/(?=\d).*").ToString();
            // Each '/', '?', '=' or '&' turns into '|', giving "|01|1234567890123|21|12345678901"
            // for the example above.
            rmattest = Regex.Replace(rmattest, @"[\/?=&]|[\/?=&](.*)", "|");

            // Each match captures a key in group 1 and its value in group 2. For the example this
            // yields ("01", "1234567890123") and ("21", "12345678901").
            var r = new Regex(@"\|(\w+]{0,})\|(\w+]*?)");
            var capturedGroup = r.Matches(rmattest);

            var result = new ScanProperty();
            // Unknown keys are ignored, and a repeated key overwrites its earlier value.
            foreach (Match item in capturedGroup)
                switch (item.Groups[1].Value)
                {
                    case "21":
                        result.Id = item.Groups[2].Value;
                        break;
                    case "01":
                        result.EAN = item.Groups[2].Value;
                        break;
                    case "10":
                        result.Bat = item.Groups[2].Value;
                        break;
                    case "241":
                        result.Art = item.Groups[2].Value;
                        break;
                    case "TR1":
                        result.Tr1 = item.Groups[2].Value;
                        break;
                    case "TR2":
                        result.Tr2 = item.Groups[2].Value;
                        break;
                    case "TR3":
                        result.Tr3 = item.Groups[2].Value;
                        break;
                    case "TR4":
                        result.Tr4 = item.Groups[2].Value;
                        break;
                    case "FU1":
                        result.Fu1 = item.Groups[2].Value;
                        break;
                    case "FU2":
                        result.Fu2 = item.Groups[2].Value;
                        break;
                }

            // Accepted only with a 13-character EAN and an 11-character Id, as in the example;
            // otherwise null.
            if (result.EAN?.Length != 13 || result.Id?.Length != 11) return null;

            result.QR = scanText;

            return result;
        }
    }
}
