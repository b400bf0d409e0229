/*
 * Shows the documents linked to one scan. On navigation the scan id comes from the "AbdItem"
 * parameter, as sent by ABDViewModel, or otherwise from the stored "ScanProperty". That id is used
 * to query SQLite for AssetDocuments, and the result replaces ListAssetDoc. OpenUriCommand opens a
 * document link in the system browser.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Extensions;
using System;

using TraceApp.Abstract;
using TraceApp.Services.Interfaces;
using TraceApp.Business;
using TraceApp.Model.RestModel;
using TraceApp.Model.SQLTableModel;
using TraceApp.DAL;
using TraceApp.Extensions;
using TraceApp.Factory;
using TraceApp.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using TraceApp.Model;
using System.Linq;

namespace TraceApp.ViewModels
{
    public class AssetDocViewModel: ViewModelWithProduct
    {
        #region Services

        private readonly ISQLiteService _sqlLiteService;
        private IMessageService _messageService;

        #endregion

        #region Command
        /// <summary>
        /// Its handler catches only UriFormatException and logs it as a debug trace; any other
        /// exception from building or opening the Uri is not caught there.
        /// </summary>
        private Command<string> openUriCommand;
        public Command<string> OpenUriCommand
        {
            get => openUriCommand;
            private set
            {
                if (object.Equals(OpenUriCommand, value))
                {
                    return;
                }

                openUriCommand = value;
                OnPropertyChanged(nameof(OpenUriCommand));
            }
        }
        #endregion


        #region Attribut
        private List<AssetDocuments> listAssetDoc;
        /// <summary>
        /// Compared by reference, so each newly fetched list raises one change notification even
        /// when its contents are identical.
        /// </summary>
        public List<AssetDocuments> ListAssetDoc
        {
            get => listAssetDoc;
            set
            {
                if (object.Equals(ListAssetDoc, value))
                {
                    return;
                }

                listAssetDoc = value;
                OnPropertyChanged(nameof(ListAssetDoc));
            }
        }

        #endregion

        public AssetDocViewModel(IUiService uiService, INavigationService navigationService, ILoggerService loggerService,
           IWeldingService weldingService, IProductService productService, IMessageService messageService,
           ICommonService commonService, ISettingService settingService, IScanService scanService,
           IPicturesService picturesModelService, IProductImageService productImageService,
           IDecoderFactory decoderFactory, ISQLiteService sqliteService)
            : base(uiService, navigationService, loggerService, weldingService,
                productService, commonService, settingService, scanService, decoderFactory, picturesModelService, productImageService)
        {
            _messageService = messageService;
            new Tracking();
            _sqlLiteService = sqliteService;

            OpenUriCommand = new Command<string>(async (url) =>
            {
                try
                {
                    await Browser.OpenAsync(new Uri(url), BrowserLaunchMode.SystemPreferred).ConfigureAwait(false);
                }
                catch (UriFormatException e)
                {
                    // the URI is not valid
                    loggerService.TraceDebug($"Cannot open. URI is malformed:{e}");
                }
            });
        }

        public async override Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);

            await FetchAssetDocuments(parameters);

        }

        /// <summary>
        /// An "AbdItem" parameter takes priority over the stored ScanProperty. If the query throws,
        /// its message is shown as a long alert and the previous list stays in place.
        /// </summary>
        private async Task FetchAssetDocuments(NavigationParameters parameters) {
            string scanId = "";
            if (parameters.TryGetValueAs("AbdItem", out ABDItem abdItem)) {
                scanId = abdItem.Id;
            }
            else {
                scanId = UiService.GetProperty<ScanProperty>("ScanProperty").Id;
            }

            try {
                var getAssetDolist = await _sqlLiteService.GetAsync<AssetDocuments>(x => x.ScanId == scanId);
                // Materializes the query result so the view binds to a concrete List.
                ListAssetDoc = getAssetDolist.ToList();
            }
            catch (Exception ex) {
                _messageService.LongAlert(ex.Message);
            }
        }

    }
}
