/*
 * Drives the running app through its help screens in one session and checks what each one shows. A
 * sync runs first, then the test goes from Settings to Help. From there it compares the icon guide
 * row by row with its view model's list, checks the manual link in the device's browser log, and
 * walks the quality-check lists to their steps and reference photos. The steps must keep this
 * order, because each wait returns the view model of the page that the previous command opened.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TraceApp.Droid;
using TraceApp.Resx;
using TraceApp.Tests.Business;
using TraceApp.UserControl;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace TraceApp.Tests.Jobs
{
    /// <summary>
    /// Help: the icon guide, the online manual in the browser, the stored quality-check lists
    /// with their steps' reference photos.
    /// </summary>
    [Collection(AppDataFolder.Name)]
    public class HelpTests
    {
        [Fact]
        public async Task HelpShowsTheIconGuideOpensTheManualAndListsTheStoredQualityCheckStepsWithTheirPhotos()
        {
            using (var session = await AppSession.StartAsync())
            {
                // A sync brings the steps' reference pictures.
                ((AppShell)session.App.MainPage).SyncCommand.Execute(null);
                // The wait keeps going while the delegate returns null, so it ends only once the
                // log records SyncView disappearing, which means the sync is over.
                await session.WaitUntilAsync(() => session.Log.Contains("disappear: TraceApp.Views.SyncView") ? session.Log : null);
                await session.WaitForPageAsync<WelcomeViewModel>();
                ((AppShell)session.App.MainPage).SettingCommand.Execute(null);
                var settings = await session.WaitForPageAsync<SettingViewModel>();
                settings.HelpCommand.Execute(null);
                var help = await session.WaitForPageAsync<HelpSettingViewModel>();

                // The guide's rows: each icon with its title and text, as the guide's list has them.
                help.GotoIconDescriptionCommand.Execute(null);
                var guide = await session.WaitForPageAsync<HelpViewModel>();
                // Each child of the scrolled StackLayout is one row. Its second child holds
                // HtmlLabels, and each label's spans are joined into one string, so a row becomes
                // an array of title and description.
                var rows = ((StackLayout)((ScrollView)((ContentPage)session.ShownPage).Content).Content).Children.Cast<StackLayout>()
                    .Select(x => ((StackLayout)x.Children[1]).Children.Cast<HtmlLabel>().Select(y => string.Concat(y.FormattedText.Spans.Select(z => z.Text))).ToArray());
                Assert.Equal(guide.HelpListItems.Select(x => new[] { x.Title, x.Description }), rows);
                await Shell.Current.Navigation.PopAsync();
                await session.WaitForPageAsync<HelpSettingViewModel>();

                help.OpenHelpDocumentsCommand.Execute(null);
                // Skipping the first entry and taking the single one left gives the URL this
                // command opened. It stays null until that URL appears, and fails if more than one
                // entry follows.
                Assert.Equal(AppSession.Server.Url + "/welding/softwares", await session.WaitUntilAsync(() => session.DeviceLog("browser.log").Skip(1).SingleOrDefault()));

                // The page's own button for the quality-check lists.
                session.ShownPage.Descendants().OfType<ImageTextButton>().Single(x => x.Text == AppResources.setting_view_qa).ClickCommand.Execute(null);
                // Waiting for two items makes sure the lists have loaded, not just that the page
                // is shown.
                var lists = await session.WaitForPageAsync<QCListViewModel>(x => x.QCListItems.Count == 2);
                Assert.Equal(new[] { "Electrofusion joint", "Flange joint" }, lists.QCListItems.Select(x => x.Name));
                lists.SelectedItem = lists.QCListItems[1];
                var steps = await session.WaitForPageAsync<QCStepListViewModel>(x => x.QCStepListItems.Count == 2);
                Assert.Equal("Flange joint", steps.QCListName);
                Assert.Equal(new[] { "Gasket seated: Gasket centred on the flange", "Bolts tightened crosswise: Torque in three passes" },
                    steps.QCStepListItems.Select(x => $"{x.Name}: {x.Instruction1}"));
                // Only the file names are compared, so the folder the sync stored the pictures in
                // does not matter.
                Assert.Equal(new[] { "qc_ref_2_1.jpg", "qc_ref_2_2.jpg" }, steps.QCStepListItems.Select(x => Path.GetFileName(((FileImageSource)x.ImageStep).File)));

                // A step's reference photo is its own list's (step ids repeat from list to list).
                steps.SelectedQcStep = steps.QCStepListItems[1];
                var photo = await session.WaitForPageAsync<PictureRefViewModel>(x => x.RefPicture != null);
                // The file is qc_ref_2_2, from the second list, and not a step 2 that belongs to
                // the first list.
                Assert.Equal("qc_ref_2_2.jpg", Path.GetFileName(((FileImageSource)photo.RefPicture).File));

                // Back twice with the device's back: another list opens its steps.
                MainActivity.Current.OnBackPressed();
                // Each back press pops one page. Waiting here makes sure the pop has finished
                // before the next press.
                await session.WaitForPageAsync<QCStepListViewModel>();
                MainActivity.Current.OnBackPressed();
                await session.WaitForPageAsync<QCListViewModel>();
                lists.SelectedItem = lists.QCListItems[0];
                // Waiting for three steps tells this list apart from the two-step list shown
                // before.
                steps = await session.WaitForPageAsync<QCStepListViewModel>(x => x.QCStepListItems.Count == 3);
                Assert.Equal("Electrofusion joint", steps.QCListName);
            }
        }
    }
}
