/*
 * Drives a one-shot synchronisation screen. On navigation it takes the product list passed in,
 * builds a tree of StepWorkflow steps and runs them while updating a shared ProgressModel. Four
 * top-level sub-workflows are registered in order: send local data, fetch the flow sequence,
 * upload pictures, then download server data; most steps call a service and then add to
 * ProgressBar.Progress. Sync wraps the run and turns failures into alerts, offline mode, a retry
 * loop or a return to the previous page. On success it navigates either to the requested page type
 * or back. The product list is kept so that, after pictures are uploaded, the matching scans can
 * have their image URLs refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanriVex;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Helpers;
using TraceApp.Model;
using TraceApp.Model.Models;
using TraceApp.Model.RestModel;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Utils;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace TraceApp.ViewModels
{
    public class SyncViewModel : ViewModelWithFooter
    {
        private readonly IScanService _scanService;
        private readonly IQualityCheckService _qualityCheckService;
        private readonly IPicturesService _picturesService;
        private readonly ITorqueService _torqueService;
        private readonly IDelay _delay;
        private readonly IUploadService _uploadService;
        private readonly IFindParametersService _findparametersService;
        private readonly IConstructionSiteService _constructionSiteService;
        private readonly IMessageService _messageService;

        /// <summary>
        /// Shared progress state read by the page. PerformOneStep adds fixed increments and
        /// SendData adds per-page fractions, so the final value depends on how many steps run and
        /// on their row counts.
        /// </summary>
        public ProgressModel ProgressBar { get; } = new ProgressModel();

        /// <summary>
        /// Root workflow, rebuilt on each OnNavigatingTo. SendData reads its step count to size
        /// progress increments, so it must be assigned before any step runs.
        /// </summary>
        private StepWorkflow _principalWorkflow;
        /// <summary>
        /// Products received through the "PRODUCTS" navigation parameter; used only to match
        /// against the scan ids returned by the product picture upload.
        /// </summary>
        private List<ProductItem> _productList = new List<ProductItem>();
        private IABDService _abdService;
        /// <summary>
        /// Page type to open after a successful sync; when it is null, Sync goes back instead. Only
        /// its Name is passed to NavigateAsync.
        /// </summary>
        private Type _navigateToAfter;
        private IFlowSequenceService _flowSequenceService;

        public SyncViewModel(
                IUiService uiService,
                INavigationService navigationService,
                ILoggerService loggerService,
                IWeldingService weldingService,
                IProductService productService,
                ICommonService commonService,
                ISettingService settingService,
                IScanService scanService,
                IUserService userService,
                IQualityCheckService qualityCheckService,
                IPicturesService picturesService,
                ITorqueService torqueService,
                IFlowSequenceService flowSequenceService,
                IConstructionSiteService constructionSiteService,
                IFindParametersService findParametersService,
                IUploadService uploadService,
                IDelay delay,
                IABDService abdService,
                IMessageService messageService
        ) : base(uiService, navigationService, loggerService, weldingService, productService, commonService, settingService)
        {
            _flowSequenceService = flowSequenceService;
            _abdService = abdService;
            _scanService = scanService
                ?? throw new ArgumentNullException(nameof(scanService));
            _qualityCheckService = qualityCheckService
                ?? throw new ArgumentNullException(nameof(qualityCheckService));
            _picturesService = picturesService
                ?? throw new ArgumentNullException(nameof(picturesService));
            _torqueService = torqueService
                ?? throw new ArgumentNullException(nameof(torqueService));
            _scanService = scanService;
            _constructionSiteService = constructionSiteService
                ?? throw new ArgumentNullException(nameof(constructionSiteService));
            _uploadService = uploadService
                ?? throw new ArgumentNullException(nameof(uploadService));
            _findparametersService = findParametersService
                ?? throw new ArgumentNullException(nameof(findParametersService));
            _delay = delay
                ?? throw new ArgumentNullException(nameof(delay));
            _messageService = messageService
                ?? throw new ArgumentNullException(nameof(messageService));
        }

        #region Override methods
        /// <summary>
        /// A missing "PRODUCTS" list throws before the try block, so that exception reaches the
        /// caller instead of being logged here.
        /// </summary>
        public override async Task OnNavigatingTo(NavigationParameters parameters)
        {
            await base.OnNavigatingTo(parameters);
            ProgressBar.ReInit();
            ProgressBar.ProgressTitle = AppResources.sync_step_data;
            await _settingService.GetPermissionsAsync();
            var value = parameters.GetValue<IEnumerable<ProductItem>>("PRODUCTS");
            _navigateToAfter = parameters.GetValue<Type>("NAVIGATE_TO_MODEL_AFTER");

            if (value == null)
            {
                throw new Exception("Invalid parameters sent to SyncViewModel");
            }

            // Copies the sequence into a new list, so it is enumerated once here and not again
            // later.
            _productList = new List<ProductItem>(value);

            try
            {

                // A fresh workflow is built on every navigation, with the sub-workflows added in
                // send, flow sequence, pictures, receive order.
                _principalWorkflow = new StepWorkflow();
                _principalWorkflow
                    .AddStubStep(BuildSendDataWorkflow())
                    .AddStubStep(BuildFlowSequence())
                    .AddStubStep(BuildSendPictureDataWorkflow())
                    .AddStubStep(BuildGetDataWorkflow());

                // Sync handles its own failures; this catch only logs what escapes from building
                // the workflow or from Sync's handlers, such as an exception thrown inside the
                // retry alert.
                await Sync();

            }
            catch (Exception e)
            {
                LoggerService.TraceException(e);
            }

        }

        public override async Task OnNavigatedFrom(NavigationParameters parameters)
        {
            await base.OnNavigatedFrom(parameters);
        }

        protected override bool CanWelcomeNavigated()
        {
            return false;
        }

        #endregion

        #region "Async Methods"
        /// <summary>
        /// Runs the whole workflow once. Progress is set to 0 and the workflow is reinitialised
        /// before ExecuteStep, so each call, including a retry, starts from a reset state.
        /// </summary>
        private async Task ServerSync()
        {
            ProgressBar.IsVisible = true;
            ProgressBar.Progress = 0;
            _principalWorkflow.ReInit();
            await _principalWorkflow.ExecuteStep();

            // Reached only when ExecuteStep completes without throwing, so the stored UTC sync
            // date is the time of the last fully completed run.
            await UiService.SavePropertyAsync(UiProperty.SyncDate, DateTime.UtcNow);
            // Keeps the progress bar on screen for half a second after completion before hiding
            // it.
            await _delay.WaitAsync(500);
            ProgressBar.IsVisible = false;
        }

        /// <summary>
        /// Asks the user whether to try again. A true result re-enters Sync, which can show this
        /// popup again on a new failure, so the user may loop until success or refusal; any other
        /// answer goes back.
        /// </summary>
        private async Task ShowRetryPopup()
        {
            bool gotoSettings = await UiService.Alert(AppResources.caution, AppResources.errorSync, AppResources.tryAgain, AppResources.cancel);
            if (gotoSettings)
            {
                LoggerService.TraceInfo("Retry");
                await Sync();
            }
            else
            {
                _navigationService.GoBackAsync();
            }

        }

        /// <summary>
        /// Runs ServerSync and chooses what comes next. On success it shows a short alert and
        /// navigates, and the SyncViewModel history entry is removed only after that navigation has
        /// completed.
        /// </summary>
        private async Task Sync()
        {
            try
            {
                await ServerSync();
                _messageService.ShortAlert(AppResources.sync_done);
                if (_navigateToAfter != null)
                {
                    await NavigationService.NavigateAsync(_navigateToAfter.Name);
                }
                else
                {
                    await NavigationService.GoBackAsync();
                }
                _navigationService.RemoveViewModelHistory<SyncViewModel>();
            }
            catch (UnauthorizedException ex)
            {
                // Authentication failure: a yes answer stores the OFFLine property as true and
                // stays on this page, while a no answer opens DownloadWaiterViewModel. Neither
                // path retries.
                LoggerService.TraceException(ex);
                bool isOfline = await UiService.YesNoAlert(AppResources.caution, AppResources.Wrong_auth);
                if (isOfline)
                {
                    await UiService.SavePropertyAsync(UiProperty.OFFLine, true);
                }
                else
                {
                    await NavigationService.NavigateAsync<DownloadWaiterViewModel>();
                }
            }
            catch (NoNetWorkException ex)
            {
                // Without a network connection the user only gets a long alert and the progress
                // bar is reset; no retry popup or navigation follows, so the page stays open.
                LoggerService.TraceException(ex);
                _messageService.LongAlert(AppResources.no_network);
                ProgressBar.ReInit();
            }
            catch (InvalidOperationException e)
            {
                // InvalidOperationException and every other exception type are handled the same
                // way: they are logged, then the retry popup is shown.
                LoggerService.TraceException(e);
                await ShowRetryPopup();
            }
            catch (Exception ex)
            {
                LoggerService.TraceException(ex);
                await ShowRetryPopup();
            }
        }

        /// <summary>
        /// Send sub-workflow. The scan id is resolved first, then tracking data is sent in pages of
        /// 15 rows through SendData, and torque data is synced followed by a progress bump.
        /// </summary>
        private StepWorkflow BuildSendDataWorkflow()
        {
            return new StepWorkflow()
                .AddStubStep(GetRealScanIdWorkFlow())
                .AddStubStep(new StepWorkflow().SetStepAction(() =>
                    SendData("Tracking", _scanService.GetTrackingCountAsync, _scanService.SendTrackingDataAsync, 15)))
                .SetStepAction(async () =>
                {
                    await _torqueService.SyncTorque().ConfigureAwait(false);
                    ProgressBar.ProgressTitle = AppResources.sync_torque;
                    PerformOneStep();
                })
                .AddStubStep(new StepWorkflow().SetStepAction(async () =>
                {
                    await _torqueService.SyncTorque().ConfigureAwait(false);
                    ProgressBar.ProgressTitle = AppResources.sync_torque;
                    PerformOneStep();
                }));
        }

        /// <summary>
        /// Receive sub-workflow, in registration order: search parameters, product data, quality
        /// checks, quality-check step pictures, then ABD data. Of the steps defined directly here,
        /// only the two quality-check steps call PerformOneStep.
        /// </summary>
        private StepWorkflow BuildGetDataWorkflow()
        {
            return new StepWorkflow().AddStubStep(new StepWorkflow().SetStepAction(async () =>
            {
                ProgressBar.ProgressTitle = AppResources.sync_step_find_parameters;
                await _findparametersService.GetFindParameters();
            }))
            .AddStubStep(BuildProductDataWorkflow())
            .AddStubStep(new StepWorkflow().SetStepAction(async () =>
            {
                ProgressBar.ProgressTitle = AppResources.sync_step_qc;
                await _qualityCheckService.GetAndSaveAllQcAsync(null);
                PerformOneStep();
            }))
            .AddStubStep(new StepWorkflow().SetStepAction(async () =>
            {
                await _qualityCheckService.GetAndSaveAllQcAsync(null);
                await _uploadService.DownloadQualityCheckStepsPictures();
                ProgressBar.ProgressTitle = AppResources.sync_step_qclist;
                PerformOneStep();
            }))
            .AddStubStep(BuildAbdDataWorkflow());
        }

        /// <summary>
        /// Picture upload step. The counts of unsent pictures and unsent notification pictures are
        /// read first. Product pictures are uploaded in every run, notification pictures only when
        /// their count is above zero, and unsent pictures whenever their count is above zero,
        /// whichever branch is taken.
        /// </summary>
        private StepWorkflow BuildSendPictureDataWorkflow()
        {
            return new StepWorkflow().SetStepAction(async () =>
                {
                    ProgressBar.ProgressTitle = AppResources.sync_step_pictures;
                    var user = UiService.GetProperty<User>("UserProperty");
                    int count = await _picturesService.GetCountNotSentPictures().ConfigureAwait(false);
                    int countNotifications = await _picturesService.GetCountNotSentNotificationPictures().ConfigureAwait(false);
                    PerformOneStep();

                    // One container token is fetched per run and shared by every upload call
                    // below.
                    var Container = await _uploadService.GetContainerUrlToken().ConfigureAwait(false);

                    // The returned scan ids are passed to FixUploadedScanIdProduct at the end of
                    // this step.
                    List<string> scan_id_uploaded = await _uploadService.UploadProductsPicture(Container).ConfigureAwait(false);

                    // With countNotifications 2 and count 3, the notifications are uploaded first,
                    // then the pictures. With 0 and 3, only the else-if branch runs and uploads
                    // the pictures. With 0 and 0, nothing beyond the product pictures is sent.
                    if (countNotifications > 0)
                    {
                        IEnumerable<Notification> uploadsNotifications = await _picturesService.GetNotSentNotificationPictures().ConfigureAwait(false);
                        foreach (Notification notification in uploadsNotifications)
                        {
                            await _uploadService.UploadNotificationPicture(notification, Container);
                        }
                        if (count > 0)
                        {
                            IEnumerable<Picture> uploads = await _picturesService.GetNotSentPictures().ConfigureAwait(false);
                            foreach (Picture upload in uploads)
                            {
                                await _uploadService.UploadPicture(upload, Container);
                            }
                        }
                    }
                    else if (count > 0)
                    {
                        IEnumerable<Picture> uploads = await _picturesService.GetNotSentPictures().ConfigureAwait(false);
                        foreach (Picture upload in uploads)
                        {
                            await _uploadService.UploadPicture(upload, Container);
                        }
                    }
                    // Runs last, once every upload in this step has finished.
                    await FixUploadedScanIdProduct(scan_id_uploaded).ConfigureAwait(false);

                }
            );
        }

        /// <summary>
        /// Single step that fetches the flow sequence; it does not advance the progress bar.
        /// </summary>
        private StepWorkflow BuildFlowSequence()
        {
            return new StepWorkflow().SetStepAction(async () =>
            {
                ProgressBar.ProgressTitle = AppResources.flow_sequence;
                await _flowSequenceService.FetchFlowSequence();
            });
        }


        /// <summary>
        /// Product sub-workflow with two steps. The first runs a full product fetch only when a
        /// user is stored under "UserProperty" and no local date is found. The second fetches
        /// non-standard products relative to the current UTC time and advances progress.
        /// </summary>
        private StepWorkflow BuildProductDataWorkflow()
        {
            return new StepWorkflow().AddStubStep(new StepWorkflow().SetStepAction(async () =>
            {
                // Force premier fetch et ne pas mettre à jour si erreur ws
                User user = UiService.GetProperty<User>("UserProperty");
                if (user != null)
                {
                    // The last-modified date is queried only when at least one product is stored.
                    // With zero products the date is null, which triggers the full fetch from
                    // offset 0 below; if products exist but the query returns null, the full fetch
                    // runs too.
                    DateTime? date = await ProductService.GetTotalProductAsync().ConfigureAwait(false) > 0 ? await ProductService.GetTheLastModifiedGFProductDateAsync().ConfigureAwait(false) : (DateTime?)null;
                    if (date == null)
                    {
                        await ProductService.GetAndSaveProductAsync(0, null, new DateTime(2021, 1, 1));
                    }
                }
            })).AddStubStep(new StepWorkflow().SetStepAction(async () =>
            {
                ProgressBar.ProgressTitle = AppResources.sync_step_data;
                await ProductService.GetNonStandardGFProductAsync(DateTime.UtcNow);
                PerformOneStep();

            }));

        }

        /// <summary>
        /// Single ABD step that calls SyncAll under a fixed progress title, with no progress
        /// increment.
        /// </summary>
        private StepWorkflow BuildAbdDataWorkflow()
        {
            return new StepWorkflow().AddStubStep(new StepWorkflow().SetStepAction(async () =>
            {
                ProgressBar.ProgressTitle = "ABD";
                await _abdService.SyncAll();
            }));
        }

        /// <summary>
        /// Resolves the real scan id for the scan stored under SCAN_PROPERTY. The service is called
        /// even when no scan id is stored. Only a non-empty id leads to rewriting torque records
        /// from the old id to the new one and saving the updated property.
        /// </summary>
        private StepWorkflow GetRealScanIdWorkFlow()
        {
            return new StepWorkflow().SetStepAction(async () =>
            {
                ProgressBar.ProgressTitle = AppResources.sync_step_tracking;
                ScanProperty scanProperty = UiService.GetProperty<ScanProperty>(UiProperty.SCAN_PROPERTY);
                string scanId = scanProperty?.Id;
                // scanId is null here when SCAN_PROPERTY is absent, because of the
                // null-conditional access.
                string newScanId = await ProductService.GetRealScanIdForVQRAsync(scanId);
                if (!string.IsNullOrEmpty(scanId))
                {
                    await _torqueService.SwitchToRealScanId(scanId, newScanId);
                    scanProperty.Id = newScanId;
                    await UiService.SavePropertyAsync(UiProperty.SCAN_PROPERTY, scanProperty, false);
                }
                PerformOneStep();
            });
        }

        // Tache générique : étape de fetch de données à partir du Web Service
        // resourceName: Nom de la ressource pour laquelle on fait le fecth de données (à des fins de log)
        // limit: Taille de la page à fetcher (le fetch peut alors être fait en plusieurs fois)
        // getCountAsync: Fonction asynchrone qui retourne le nombre de lignes total
        private async Task TaskProcessGetDataAsync(string resourceName, Func<DateTime?, Task<int>> getCountAsync, Func<int, int?, DateTime?, Task> getDataAsync, Func<Task> clearDataAsync, Func<Task<int>> getTotalInsertAsync, Func<int> nbEtapeFunc, DateTime? since, int limit)
        {

            // Generic paged fetch: clears local data and counts remote rows, then downloads
            // ceil(count/limit) pages. Example: count 250, limit 100 and nbEtapeFunc() 5 give 3
            // pages at offsets 0, 100 and 200, each adding 1/15 to progress, so the pages add 1/5
            // in total. With count 0 only PerformOneStep runs. Finally the inserted total is
            // logged next to the remote count.
            int count = 0;
            // The count is written inside a Task.Run closure; it is read only after the WhenAll
            // below has awaited that task.
            var assignedCountTask = Task.Run(async () =>
            {
                count = await getCountAsync.Invoke(since);
            });
            //suppression base sqlite
            await Task.WhenAll(
                clearDataAsync.Invoke()
            );


            await Task.WhenAll(clearDataAsync.Invoke(), assignedCountTask);


            int nbSubEtape = (int)Math.Ceiling((double)count / (double)limit);
            int nbEtape = nbEtapeFunc();

            if (nbSubEtape > 0)
            {
                // The 1f literal makes this a floating-point division; integer division would give
                // 0 whenever the product is above 1.
                double step = 1f / (nbSubEtape * nbEtape);
                for (int i = 0; i < nbSubEtape; i++)
                {
                    await getDataAsync.Invoke(i * limit, limit, since);
                    ProgressBar.Progress += step;
                }
            }
            else
            {
                PerformOneStep();
            }

            int total = await getTotalInsertAsync.Invoke();
            LoggerService.TraceInfo("{0} : db:{1} ws:{2}", resourceName, total, count);

        }

        /// <summary>
        /// Sends local rows in pages. Example: count 37 and limit 15 give 3 calls at offsets 0, 15
        /// and 30; if GetEtapeCount() returns 4, each page adds 1/12, so the send adds 1/4 in
        /// total. With count 0, PerformOneStep adds its fixed 0.10 instead. The sum of the returned
        /// counts is logged next to the local total.
        /// </summary>
        private async Task SendData(string resourceName, Func<Task<int>> getCountAsync, Func<int, int, Task<int>> sendDataAsync, int limit)
        {
            int count = 0;
            int sendCount = 0;
            count = await getCountAsync.Invoke();

            LoggerService.TraceInfo("Total : " + count.ToString());

            if (count > 0)
            {
                var nbSubEtape = Math.Ceiling((double)count / (double)limit);
                // Depends on _principalWorkflow being assigned, which OnNavigatingTo does before
                // it runs Sync.
                double step = 1.0 / (nbSubEtape * _principalWorkflow.GetEtapeCount());

                for (int i = 0; i < nbSubEtape; i++)
                {
                    sendCount += await sendDataAsync.Invoke(i * limit, limit).ConfigureAwait(false);
                    ProgressBar.Progress += step;
                }
            }
            else
            {
                PerformOneStep();
            }
            LoggerService.TraceInfo("{0} : db:{1} ws:{2}", resourceName, count, sendCount);
        }
        #endregion


        #region "Utils Methods"
        /// <summary>
        /// A fixed 10 percent bump, independent of how many steps exist; the logged figure is the
        /// current progress times 100.
        /// </summary>
        private void PerformOneStep()
        {
            ProgressBar.Progress += 0.10f;
            LoggerService.TraceInfo($"Progress : {ProgressBar.Progress * 100}%");
        }

        /// <summary>
        /// Refreshes local scans after the product picture upload. Only products from _productList
        /// whose Id appears in the uploaded list are processed. For each one the updated scan is
        /// fetched and its ProductImageUrl is stored locally.
        /// </summary>
        private async Task FixUploadedScanIdProduct(List<string> scan_id_uploaded)
        {
            List<ProductItem> productsToFix = new List<ProductItem>();
            foreach (ProductItem product in _productList)
            {
                if (scan_id_uploaded.Contains(product.Id))
                {
                    productsToFix.Add(product);
                }
            }
            foreach (ProductItem product in productsToFix)
            {
                try
                {
                    Tracking trackingData = await _scanService.GetUpdatedScanDataAsync(product.Id, null);
                    // A missing tracking record or scan, a blank image URL, a false update result
                    // or an exception is logged as a warning for that product only. The loop then
                    // moves on, so one failure neither stops the other products nor fails the
                    // sync.
                    if (trackingData?.Scan == null)
                    {
                        LoggerService.TraceWarning("Cannot find update tracking data after upload : " + product.Id);
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(trackingData.Scan.ProductImageUrl))
                    {
                        LoggerService.TraceWarning("Cannot update after upload, no product image given : " + product.Id);
                        continue;
                    }
                    bool update = await _scanService.UpdateScanImageUrl(product.Id, trackingData.Scan.ProductImageUrl).ConfigureAwait(false);
                    if (!update)
                    {
                        LoggerService.TraceWarning("Cannot update after upload, UpdateScanImageUrl fail : " + product.Id);
                    }
                }
                catch (Exception ex)
                {
                    LoggerService.TraceWarning("Cannot update after upload : " + product.Id);
                    LoggerService.TraceException(ex);
                }
            }
        }
        #endregion
    }
}
