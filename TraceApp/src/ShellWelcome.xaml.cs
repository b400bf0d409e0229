/*
 * Shell for the welcome flow that tells the model of each EntryPointView added as a child whether
 * ABD should open afterwards, using the flag given to the constructor.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TraceApp.Views;
using TraceApp.ViewModels;
namespace TraceApp
{
    /// <summary>
    /// ShellWelcome
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShellWelcome : Shell
    {
        private bool _fromAbd;

        /// <summary>
        /// ShellWelcome
        /// </summary>
        public ShellWelcome()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ShellWelcome
        /// </summary>
        /// <param name="fromAbd"></param>
        public ShellWelcome(bool fromAbd = false) : this()
        {
            _fromAbd = fromAbd;
        }

        private void BaseShellItem_OnAppearing(object sender, EventArgs e)
        {
        }

        private void Element_OnChildAdded(object sender, ElementEventArgs e)
        {
            // Children that are not an EntryPointView, or whose Model is null, are skipped.
            EntryPointViewModel model = (e.Element as EntryPointView)?.Model;
            if (model != null)
            {
                model.OpenAbdAfter = _fromAbd;
            }
        }
    }
}
