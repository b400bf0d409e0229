/*
 * Routes incoming app-link URIs to handlers and acts on what they carry. HandleUri picks a route
 * from the URI scheme and host, or from the first path segment when the host is blank. It then
 * sends the URI either to the ABD sketch path or to the welding path. The ABD path decodes a
 * compressed, Base64-encoded JSON document, posts it to the server and may open the ABD view. The
 * welding path reads a protocol CSV file named in the query arguments, checks it against the
 * welding in progress and updates that record. Both paths use the injected services held in
 * protected fields and report failures mainly through logs and user alerts.
 */
using LanriVex;
using LanriVex.Extensions;
using BRIRETO.TT.ABD.Common.DTO.Data;
using BRIRETO.TT.ABD.Common.ImportExportServices;
using ObdaRa.InterApp.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Essentials;
using WeldingStatus = TraceApp.Model.WeldingStatus;

namespace TraceApp.Services
{
    public class IncomingUriParser : IIncomingUriParser
    {
        /// <summary>
        /// Collaborators set once by the constructor; they are protected so subclasses can reach
        /// them.
        /// </summary>
        protected ILoggerService Logger;
        protected IUriRoute UriRoute;
        protected IABDService ABDService;
        protected ICSVReader CsvReader;
        protected IAppLinkService AppLinkService;
        protected ICommonService CommonService;
        protected IWeldingService WeldingService;
        protected IUiService UiService;
        protected IProductService ProductService;
        protected IMessageService MessageService;
        protected INavigationService NavigationService;
        protected IIncomingUriParserSpecific IncomingUriParserSpecific;

        /// <summary>
        /// All twelve dependencies are stored as given and none is checked for null here, so a
        /// missing service only surfaces when a method that uses it runs.
        /// </summary>
        public IncomingUriParser(ILoggerService logger,
                                 IUriRoute uriRoute,
                                 IABDService abdService,
                                 ICSVReader csvReader,
                                 IAppLinkService applinkService,
                                 ICommonService commonService,
                                 IWeldingService weldingService,
                                 IUiService uiService,
                                 IProductService productService,
                                 IMessageService messageService,
                                 INavigationService navigationService, 
                                 IIncomingUriParserSpecific incomingUriParserSpecific)
        {
            Logger      = logger;
            UriRoute    = uriRoute;
            ABDService  = abdService;
            CsvReader   = csvReader;
            AppLinkService = applinkService;
            CommonService = commonService;
            WeldingService = weldingService;
            UiService = uiService;
            ProductService = productService;
            MessageService = messageService;
            NavigationService = navigationService;
            IncomingUriParserSpecific = incomingUriParserSpecific;                                        
        }

        /// <summary>
        /// Returns false for URIs that no route claims, otherwise the chosen handler's result.
        /// Scheme, host and identifier comparisons go through ToLower, so "ABD" and "abd" route
        /// alike.
        /// </summary>
        public async Task<bool> HandleUri(Uri uri)
        {
            Logger?.TraceDebug($"uri received: {uri}");
            //Welding AIR
            if (uri.Scheme.ToLower() == "tracktracescheme" && uri.Host.ToLower() == "com.teltalin.trace-app")
            {
                // This scheme and host pair skips the identifier switch and goes straight to the
                // welding handler with the decoded query arguments, the same as the "weldingair"
                // case below.
                UriDecoder info = uri.DecodeInfo();
                var param = info.QueryArgs;
                return await HandleWeldingCode(param).ConfigureAwait(false);
            }
            // The route name normally comes from the host; when the host is blank, the first
            // decoded path segment is used instead.
            string identifier = uri.Host;
            if (string.IsNullOrWhiteSpace(identifier))
                identifier = uri.DecodeInfo().Paths.FirstOrDefault();
            switch (identifier.ToLower())
            {
                case "abd":
                    return await HandleABDRequest(uri).ConfigureAwait(false);

                case "weldingair":
                    {
                        UriDecoder info = uri.DecodeInfo();
                        var param = info.QueryArgs;
                        return await HandleWeldingCode(param).ConfigureAwait(false);
                    }
            }
            // An unrecognized identifier is not an error; the caller just gets false.
            return false;
        }

        protected async Task<bool> HandleABDRequest(Uri uri)
        {
            Logger?.TraceDebug($"uri received from ABD: {uri}");
            UriDecoder info = uri.DecodeInfo();
            var paths = info.Paths;
            var args = info.QueryArgs;
            Logger?.TraceDebug("uri host: " + info.Host);
            Logger?.TraceDebug($"uri paths: {paths}");
            Logger?.TraceDebug($"uri args: {args}");
            // At least one path segment is needed, and only a first segment of "sketch" (any case)
            // is handled. The && short-circuits, so the sketch handler never runs for other paths.
            if (paths.Count < 1)
                return false;
            return paths.First().ToLower() == "sketch" && await HandleABDSketch(args).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns false when the data argument is missing, when decoding throws, or when
        /// navigation throws. A failed server post does not fail the method. A payload that
        /// deserializes to null returns true without posting or navigating.
        /// </summary>
        protected async Task<bool> HandleABDSketch(Dictionary<string, string> arguments)
        {
            if (!arguments.ContainsKey(UriRoute.ArgData))
            {
                Logger?.TraceError("ABD require data argument.");
                return false;
            }

            try
            {
                // The argument is decoded in order: Base64 to bytes, then gzip decompression, then
                // UTF-8 text, and finally JSON deserialization. The sender must therefore gzip
                // first and Base64-encode second. Any step that throws lands in the outer catch.
                string json = arguments[UriRoute.ArgData].FromBase64Bytes().DecompressGZip().ToUTF8();
                Data data = new DataImportExportOptions().ImportDeserialization.Invoke(json);
                if (data != null)
                {
                    try
                    {
                        // Status records the post result on the in-memory object: Signed after a
                        // successful post, Pending when the post throws. Either way processing
                        // continues to the view step.
                        await ABDService.PostABDSketchToServer(data).ConfigureAwait(false);
                        data.Status = AbdStatus.Signed;
                    }
                    catch (Exception ex)
                    {
                        data.Status = AbdStatus.Pending;
                        Logger?.TraceError("Cannot post ABD data to web server: " + ex.Message);
                    }

                    try
                    {
                        // The specific handler decides from the raw arguments whether the view
                        // step runs. The deserialized object is passed on as the "AbdOutput"
                        // navigation parameter.
                        if (IncomingUriParserSpecific.ABDSketchHandling(arguments))
                        {
                            //Go to ABD view
                            if (NavigationService.GetType() != typeof(ABDViewModel))
                            {
                                var navigationParams = new NavigationParameters()
                                {
                                    { "AbdOutput", data },
                                };
                                await NavigationService.NavigateAsync<ABDViewModel>(navigationParams);
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // Navigation errors are caught here on their own so they return false
                        // without reaching the outer decode handler.
                        Logger?.TraceError("Cannot go to ABD view: " + ex.Message);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger?.TraceError("Cannot save output data to output file: " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false only for an empty argument set. Every Status value, recognized or not,
        /// otherwise ends in true; outcomes are reported through logs, alerts and navigation
        /// instead.
        /// </summary>
        private async Task<bool> HandleWeldingCode(Dictionary<string, string> param)
        {   
            if (!param.Any())
                return false;
            
            // The specific handler sees every non-empty argument set before the Status dispatch,
            // including sets whose Status matches no case.
            await IncomingUriParserSpecific.HandleWeldingAirFileData(param);

            switch (param["Status"])
            {
                case "PROTOCOL":
                    // When both UnitaryID and titleID are present, titleID wins because it is
                    // assigned last.
                    string fileName = string.Empty;
                    if (param.ContainsKey("UnitaryID"))
                        fileName = param["UnitaryID"];
                    if (param.ContainsKey("titleID")) //For Android 13
                        fileName = param["titleID"];
                    // A non-empty name with directory parts or invalid file name characters is
                    // rejected before any read. An empty name passes this check and is still
                    // handed to the file reader.
                    if (!string.IsNullOrEmpty(fileName) && !IsBareFileName(fileName))
                    {
                        Logger.TraceError("Can not read file: {0}", fileName);
                        MessageService.LongAlert(AppResources.welding_protocol_file_not_found);
                        break;
                    }
                    string file = await AppLinkService.ReadFileAsync(AppLinkService.FormatFileNameIntentReceived(fileName));
                    Logger.TraceInfo(file);
                    // On a parse failure the user is alerted only if a file name was supplied; an
                    // empty name leaves just a log entry.
                    bool canParse = await CsvReader.Parse(file, ',');
                    if (!canParse)
                    {
                        Logger.TraceError("Can not read file: {0}", fileName);
                        if(!string.IsNullOrEmpty(fileName))
                            MessageService.LongAlert(AppResources.welding_protocol_file_not_found);
                    }
                    else
                    {
                        // The scan id is the text before the first underscore of the file name,
                        // e.g. "4711_protocol.csv" gives "4711". A name without underscores is
                        // used whole.
                        string scanId = fileName.Split('_')[0];
                        var unparsedQrCode = await CsvReader.FindValue(2, "QR Code");

                        // On Android only, percent escapes are decoded. Then everything from the
                        // first "</" on is dropped, e.g. "ABC</td>" becomes "ABC".
                        if (DeviceInfo.Platform == DevicePlatform.Android)
                            unparsedQrCode = Uri.UnescapeDataString(unparsedQrCode);
                        if (unparsedQrCode.Contains("</"))
                            unparsedQrCode = unparsedQrCode.Substring(0, unparsedQrCode.IndexOf("</"));

                        Logger.TraceInfo("Qr code : " + unparsedQrCode);

                        ScanInfoModel scanProperty = CommonService.ExtractScanInfo(unparsedQrCode);
                        // The protocol is accepted only if the QR code parses and names the same
                        // id as the file name; otherwise the user is alerted and sent back to the
                        // work view.
                        if (scanProperty.ScanResult == ScanResult.WrongFormat || scanProperty.NewScanProperty.Id != scanId)
                        {
                            MessageService.LongAlert(AppResources.welding_generic_error);
                            await NavigationService.NavigateAsync<WorkViewModel>();
                            break;
                        }

                        string serialNumber = await CsvReader.GetValueAsync(0, 1);
                        string fusionNumber = await CsvReader.GetValueAsync(0, 3);
                        string errorCode = await CsvReader.GetValueAsync(19, 3);

                        // Serial keeps the text after the first colon, trimmed, so "SN: 123" gives
                        // "123". Fusion keeps the first run of digits.
                        serialNumber = ExtractSerialNumber(serialNumber);
                        fusionNumber = ExtractFunctionNumber(fusionNumber);

                        //If the welding is abort, protocol is received after starting the new fusion
                        //So scanid could be the last one of the welding started, we need to check that.
                        var welding = await WeldingService.GetWeldingAutoInprogess();
                        // updateWelding becomes true in two cases: the in-progress auto welding
                        // already has this scan id, or the temp-id lookup maps the scan id back to
                        // itself. A null in-progress welding also goes through the lookup.
                        bool updateWelding = false;
                        if (welding?.ScanId != scanId)
                        {
                            var associatedScanId = await ProductService.GetScanIdFromTempIdAsync(scanId);
                            if (scanId != associatedScanId)
                            {
                                Logger.TraceError("Last fusion for current product is not in progress.");
                                MessageService.LongAlert(AppResources.welding_generic_error);
                                await NavigationService.NavigateAsync<WorkViewModel>();
                            }
                            else
                                updateWelding = true;
                        }
                        else
                            updateWelding = true;

                        if (updateWelding)
                        {
                            // A welding already recorded for this serial and fusion number is not
                            // updated again; the user is only sent back to the work view.
                            int fusionNumberInt = int.Parse(fusionNumber);
                            if (await WeldingService.CheckWeldingExistAsync(serialNumber, fusionNumberInt))
                            {
                                Logger.TraceError("This welding has already been proceed.");
                                await NavigationService.NavigateAsync<WorkViewModel>();
                            }
                            else
                            {
                                User userConnected = UiService.GetProperty<User>("UserProperty");
                                // An error code of "0" after trimming marks the protocol as
                                // succeeded; any other value marks it as an error. The raw file
                                // text and the connected user's id, which may be null, are stored
                                // with the record.
                                await WeldingService.UpdateWeldingAsync(welding.Ref, serialNumber, fusionNumberInt,
                                    errorCode.Trim() == "0" ? WeldingStatus.WELDING_AIR_RECEIVED_PROTOCOL_SUCCEED : WeldingStatus.WELDING_AIR_RECEIVED_PROTOCOL_ERROR, file, userConnected?.UserId);
                                await UiService.SavePropertyAsync<ScanProperty>("ScanProperty", scanProperty.NewScanProperty, false);
                                StatiClass.ArtId.FromWelding = true;
                                await NavigationService.NavigateAsync<WorkViewModel>();
                            }
                        }
                    }
                    break;

                case "PROTOCOLCNC":
                    // Same file name selection and name check as the PROTOCOL case.
                    string fileNameCNC = string.Empty;
                    if (param.ContainsKey("UnitaryID"))
                        fileNameCNC = param["UnitaryID"];
                    if (param.ContainsKey("titleID")) //For Android 13
                        fileNameCNC = param["titleID"];
                    if (!string.IsNullOrEmpty(fileNameCNC) && !IsBareFileName(fileNameCNC))
                    {
                        Logger.TraceError("Can not read file: {0}", fileNameCNC);
                        MessageService.LongAlert(AppResources.welding_protocol_file_not_found);
                        break;
                    }
                    string fileCNC = await AppLinkService.ReadFileAsync(AppLinkService.FormatFileNameIntentReceived(fileNameCNC));
                    Logger.TraceInfo(fileCNC);
                    Logger.TraceInfo(fileNameCNC);
                    bool canParseCNC = await CsvReader.Parse(fileCNC, ',');
                    if (!canParseCNC)
                    {
                        Logger.TraceError("Can not read file: {0}", fileNameCNC);
                        if (!string.IsNullOrEmpty(fileNameCNC))
                            MessageService.LongAlert(AppResources.welding_protocol_file_not_found);
                    }
                    else
                    {
                        // The scan id removes every "Bf" from the part before the first
                        // underscore, e.g. "Bf815_protocol.csv" gives "815".
                        var scanId = fileNameCNC.Split('_')[0].Replace("Bf", string.Empty);
                        Logger.TraceInfo(scanId);

                        // The CNC values come from different cells than in the PROTOCOL case, and
                        // no QR code check is made. Instead, the file's scan id must equal the id
                        // of the in-progress CNC welding.
                        var errorCode = await CsvReader.GetValueAsync(12, 0);
                        var fusionNumber = await CsvReader.GetValueAsync(6, 0);
                        var serialNumber = await CsvReader.GetValueAsync(46, 0);
                        var weldingCNC = await WeldingService.GetWeldingCNCInprogess();
                        if (weldingCNC != null && weldingCNC.ScanId == scanId)
                        {
                            int fusionNumberInt = int.Parse(fusionNumber);
                            User userConnected = UiService.GetProperty<User>("UserProperty");
                            // Updates the in-progress CNC record with the read values, the file
                            // text and the connected user's id, then confirms with a short alert.
                            await WeldingService.UpdateWeldingAsync(weldingCNC.Ref, errorCode,
                                fusionNumberInt, serialNumber.Trim() == "0" ?
                                WeldingStatus.WELDING_CNC_RECEIVED_PROTOCOL_SUCCEED :
                                WeldingStatus.WELDING_CNC_RECEIVED_PROTOCOL_ERROR,
                                fileCNC, userConnected?.UserId);
                            MessageService.ShortAlert(AppResources.welding_protocol_recevied);
                            await NavigationService.NavigateAsync<WorkViewModel>();

                        }
                        else
                        {
                            MessageService.LongAlert(AppResources.welding_generic_error);
                        }

                    }

                    break;

                // Start notices carry no file; they only return the user to the work view.
                case "WELDING":
                case "WELDINGCNC":
                    await NavigationService.NavigateAsync<WorkViewModel>();
                    break;

                case "ERROR":
                    {
                        //Checking if Welding is actually ongoing 
                        //It is also dangerous to put in a try catch because it will catch the navigation service call
                        //We therefore place it in an if to make sure nothing goes wrong
                        var weldingToCheck = await WeldingService.GetWeldingAutoInprogess();
                        if (weldingToCheck != null)
                        {
                            // The status update keeps the in-progress welding's own UserId rather
                            // than the connected user's.
                            await WeldingService.UpdatdeWeldingStatusAsync(weldingToCheck.Ref, WeldingStatus.WELDING_AIR_RECEIVED_PROTOCOL_ERROR, weldingToCheck.UserId);
                            await NavigationService.NavigateAsync<WorkViewModel>();
                        }
                        else
                            MessageService.LongAlert(AppResources.welding_generic_error);
                    }
                    break;
                // Mirrors ERROR, but for the CNC in-progress record and the CNC error status.
                case "ERRORCNC":
                    {
                        //Checking if Welding is actually ongoing 
                        //It is also dangerous to put in a try catch because it will catch the navigation service call
                        //We therefore place it in an if to make sure nothing goes wrong
                        var weldingToCheckCNC = await WeldingService.GetWeldingCNCInprogess();
                        if (weldingToCheckCNC != null)
                        {
                            await WeldingService.UpdatdeWeldingStatusAsync(weldingToCheckCNC.Ref, WeldingStatus.WELDING_CNC_RECEIVED_PROTOCOL_ERROR, weldingToCheckCNC.UserId);
                            await NavigationService.NavigateAsync<WorkViewModel>();
                        }
                        else
                            MessageService.LongAlert(AppResources.welding_generic_error);
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// A name counts as bare when GetFileName leaves it unchanged (no directory separators), it
        /// holds no invalid file name characters, and it is neither "." nor "..". For example,
        /// "a_b.csv" passes while "../a.csv" and "dir/a.csv" fail.
        /// </summary>
        private static bool IsBareFileName(string name)
        {
            return name == System.IO.Path.GetFileName(name)
                && name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0
                && name != "."
                && name != "..";
        }

        /// <summary>
        /// Keeps only the segment between the first and second colon, trimmed: "Serial: 123" gives
        /// "123" and "A:B:C" gives "B". Input must contain a colon, or the index throws.
        /// </summary>
        string ExtractSerialNumber(string entry)
        {
            return entry.Split(':')[1].Trim();
        }

        string ExtractFunctionNumber(string entry)
        {
            // The pattern skips leading non-digits and captures the first digit run, which may be
            // empty: "No. 42 / 7" gives "42" and "abc" gives "".
            Regex regex = new Regex(@"[^\d]*([\d]*).*");
            Match match = regex.Match(entry);
            if (match.Success)
            {
                return match.Groups[1].Value;
            }
            return string.Empty;
        }

    }
}
