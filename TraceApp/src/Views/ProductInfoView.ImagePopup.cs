/*
 * Wires the product-info page's lifecycle hooks to view-model actions and restores the shown image
 * on resume. The constructor sets appear, disappear and resume handlers, while RedirectToPopUpView
 * opens an image in a popup.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TraceApp.DomainModel;
using TraceApp.ViewModels;
using TraceApp.Abstract;
using TraceApp.BusinessLogic;
using Rg.Plugins.Popup.Services;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using LanriVex;
using LanriVex.NumberUtilities;
using LanriVex.ValidationHelpers;
using TorviTra.Database_Models;
using GF_Ui.Default_Screens;
using Plugin.Media;
using ExifLibrary;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductInfoView : TypedContentPageBase<ProductInfoViewModel>
    {
        /// <summary>
        /// Index into ProductDataProxy.Images used on resume; as an int field it starts at 0.
        /// </summary>
        private int ChosenImageIndex;
        
        public ProductInfoView()
        {
            InitializeComponent();
            // Hooks are assigned after InitializeComponent, which creates the ProductInfoViewPage
            // element they attach to.
            ProductInfoViewPage.OnResume = this.OnResumeMethod;
            ProductInfoViewPage.OnDisappear = this.OnPageDisappear;
            ProductInfoViewPage.OnAppear = this.OnPageAppear;
        }

        private void OnPageAppear()
        {
        }

        private void OnPageDisappear()
        {
            // The pattern match skips the call when BindingContext is null or another type.
            if(BindingContext is ProductInfoViewModel viewModel)
            {
                viewModel.OnPageDisappear();
            }
        }

        private async Task OnResumeMethod()
        {
            
            if (BindingContext is ProductInfoViewModel viewModel)
            {
                // The view model and the Display control get the same image, so both agree.
                viewModel.SelectedImage = viewModel.ProductDataProxy.Images[ChosenImageIndex];
                Display.Source = viewModel.ProductDataProxy.Images[ChosenImageIndex];
            }
            await Task.CompletedTask;
        }

        public void RedirectToPopUpView(ImageBase obj)
        {
            // PushAsync is not awaited, so this returns before the popup appears.
            PopupNavigation.Instance.PushAsync(new ImageView((ImageBase)obj));
        }


    }



}
