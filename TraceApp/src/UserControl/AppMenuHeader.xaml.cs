/*
 * Serves as the header grid of the app menu: it exposes commands for logout, user info and menu
 * toggling, plus the current User. The toggle command is built in the constructor and flips
 * IsExpanded on each call. The current user is loaded asynchronously after the XAML is
 * initialized. Every setter skips equal values and raises a change notification, so bound views
 * update only on real changes.
 */
using Plugin.Media.Abstractions;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using TraceApp.Business;
using TraceApp.Model.SQLTableModel;
using Xamarin.Forms;

namespace TraceApp.UserControl
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class AppMenuHeader : Grid, INotifyPropertyChanged
    {
        #region Command

        /// <summary>
        /// Two-way bindable property with a null default, so a parent page can supply the logout
        /// handler through a binding.
        /// </summary>
        public static readonly BindableProperty OnLogoutCommandProperty =
        BindableProperty.Create(
          "OnLogoutCommand",
          typeof(ICommand),
          typeof(AppMenuHeader),
          null, BindingMode.TwoWay);

        public ICommand OnMenuClickCommand
        {
            get => onMenuClickCommand;
            set
            {
                // Reassigning the same command returns early, so no redundant change notification
                // is raised.
                if (Equals(onMenuClickCommand, value)) return;
                onMenuClickCommand = value;

                OnPropertyChanged(nameof(OnMenuClickCommand));
            }
        }

        public static readonly BindableProperty UserInfoCommandProperty =
        BindableProperty.Create(
          "UserInfoCommand",
          typeof(ICommand),
          typeof(AppMenuHeader),
          null, BindingMode.TwoWay);

        public ICommand UserInfoCommand
        {
            get => (ICommand)GetValue(UserInfoCommandProperty);
            set
            {
                if (Equals(UserInfoCommand, value)) return;
                SetValue(UserInfoCommandProperty, value);

                OnPropertyChanged(nameof(UserInfoCommand));
            }
        }

        /// <summary>
        /// Backed by a plain field rather than a bindable property, so it can only be set from
        /// code; OnMenuClick toggles it.
        /// </summary>
        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                if (isExpanded == value) return;
                isExpanded = value;

                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        public ICommand OnLogoutCommand
        {
            get => (ICommand)GetValue(OnLogoutCommandProperty);
            set
            {
                if (Equals(OnLogoutCommand, value)) return;
                SetValue(OnLogoutCommandProperty, value);

                OnPropertyChanged(nameof(OnLogoutCommand));
            }
        }

        private ICommand onMenuClickCommand;

        private bool isExpanded;

        User user;

        public User User
        {
            get => user;
            set
            {
                if (Equals(user, value)) return;
                user = value;

                OnPropertyChanged(nameof(User));
            }
        }
        #endregion Command

        #region .ctor

        public AppMenuHeader()
        {
            // The command is assigned before InitializeComponent, so the XAML finds it already set
            // when it loads.
            OnMenuClickCommand = new Command(OnMenuClick);
            InitializeComponent();
            // Init is not awaited, so the constructor returns while User is still null; User is
            // filled in later.
            Init();
        }

        #endregion .ctor

        #region Events
        /// <summary>
        /// Each call inverts the flag, so successive taps go false, true, false.
        /// </summary>
        void OnMenuClick(object obj) { IsExpanded = !IsExpanded; }

        /// <summary>
        /// Runs as async void, so any failure is caught here and printed to the console, and User
        /// keeps its previous value.
        /// </summary>
        async void Init()
        {
            try
            {
                User = await App.CurrentApp.Container.Resolve<UserService>().GetCurrentUserAsync();

            }
            catch (Exception e) { Console.WriteLine(e); }
        }

        #endregion Events

    }
}
