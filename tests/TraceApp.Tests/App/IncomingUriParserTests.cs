/*
 * Tests how IncomingUriParser handles app links. It uses the real UriRoute, CSVReader and
 * CommonService and fakes for the other services. The app-link fake turns a UnitaryID into a file
 * name by appending ".txt" and returns the protocol text only for ScanId plus "_7". A protocol
 * link should pass its query to the platform-specific handler, update the weld in progress with
 * values read from the CSV, save the scan property and open the work page. A link with a path in
 * its file name, or with an unknown host, should read no file and record nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObdaRa.InterApp;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Services;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xunit;

namespace TraceApp.Tests.App
{
    public class IncomingUriParserTests
    {
        private const string ScanId = "A1B2C3D4E5F6G7H8J";
        /// <summary>
        /// The QR text embedded in the protocol starts its query with ScanId.
        /// </summary>
        private const string Qr = "HTTP://QR-UT.COM?" + ScanId + "&ART=390121006&TR1=&TR2=&BAT=&FU1=&TR3=&TR4=&FU2=";

        // A WeldinAir protocol: serial in cell (0,1), fusion number in (0,3), error code in (19,3),
        // the product's QR code under the "QR Code" header of row 2.
        private const string Protocol = "WeldinAir protocol\nSN: 4711\nFusion,QR Code\nNo. 0042," + Qr + ",,,,,,,,,,,,,,,,,,0\n";

        private readonly Fake<IAppLinkService> _appLink = Fake<IAppLinkService>.Create();
        private readonly Fake<IWeldingService> _welding = Fake<IWeldingService>.Create();
        private readonly Fake<IUiService> _ui = Fake<IUiService>.Create();
        private readonly Fake<IMessageService> _messages = Fake<IMessageService>.Create();
        private readonly Fake<INavigationService> _navigation = Fake<INavigationService>.Create();
        private readonly Fake<IIncomingUriParserSpecific> _specific = Fake<IIncomingUriParserSpecific>.Create();
        private readonly IncomingUriParser _parser;

        public IncomingUriParserTests()
        {
            var logger = Fake<ILoggerService>.Create().Object;
            // UnitaryID ScanId_7 becomes ScanId_7.txt, the only name for which ReadFileAsync below
            // returns the protocol; any other name reads null.
            _appLink.Answers[nameof(IAppLinkService.FormatFileNameIntentReceived)] = args => args[0] + ".txt";
            _appLink.Answers[nameof(IAppLinkService.ReadFileAsync)] = args => Task.FromResult((string)args[0] == ScanId + "_7.txt" ? Protocol : null);
            // The weld in progress; its Ref, weld-1, must be the first argument UpdateWeldingAsync
            // receives.
            _welding.Answers[nameof(IWeldingService.GetWeldingAutoInprogess)] = _ => Task.FromResult(new Connection { ScanId = ScanId, Ref = "weld-1" });
            _parser = new IncomingUriParser(logger, new UriRoute(), Fake<IABDService>.Create().Object, new CSVReader(logger), _appLink.Object,
                new CommonService(_ui.Object), _welding.Object, _ui.Object, Fake<IProductService>.Create().Object, _messages.Object,
                _navigation.Object, _specific.Object);
        }

        [Fact]
        public async Task AWeldingProtocolLinkRecordsTheWeldAndOpensTheWorkPage()
        {
            var handled = await _parser.HandleUri(new Uri("tracktracescheme://com.teltalin.trace-app?Status=PROTOCOL&UnitaryID=" + ScanId + "_7"));

            Assert.True(handled);
            Assert.Equal(ScanId + "_7", ((Dictionary<string, string>)_specific.Call(nameof(IIncomingUriParserSpecific.HandleWeldingAirFileData))[0])["UnitaryID"]);
            // Expected in order: the weld ref, serial 4711, fusion number 42 parsed from "No.
            // 0042", the success status, the raw protocol text and a null last argument.
            Assert.Equal(new object[] { "weld-1", "4711", 42, WeldingStatus.WELDING_AIR_RECEIVED_PROTOCOL_SUCCEED, Protocol, null },
                _welding.Call(nameof(IWeldingService.UpdateWeldingAsync)));
            // The second argument of SavePropertyAsync is the ScanProperty, whose Id must be
            // ScanId.
            Assert.Equal(ScanId, ((ScanProperty)_ui.Call(nameof(IUiService.SavePropertyAsync))[1]).Id);
            Assert.Equal("WorkViewModel", _navigation.Call(nameof(INavigationService.NavigateAsync))[0]);
        }

        [Fact]
        public async Task AMalformedLinkReadsNoFileAndRecordsNothing()
        {
            // The file name carries a path out of the shared folder.
            var handled = await _parser.HandleUri(new Uri("tracktracescheme://com.teltalin.trace-app?Status=PROTOCOL&UnitaryID=..%2F..%2Fsecrets"));
            // A host other than the app's own is not handled, so HandleUri returns false.
            var unknown = await _parser.HandleUri(new Uri("tracktracescheme://elsewhere?Status=PROTOCOL"));

            // The link with the path-bearing UnitaryID still counts as handled; the alert is shown
            // in place of a file read.
            Assert.True(handled);
            Assert.False(unknown);
            // Null means the fake never saw the call.
            Assert.Null(_appLink.Call(nameof(IAppLinkService.ReadFileAsync)));
            Assert.Null(_welding.Call(nameof(IWeldingService.UpdateWeldingAsync)));
            Assert.NotNull(_messages.Call(nameof(IMessageService.LongAlert)));
        }
    }
}
