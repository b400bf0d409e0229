// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: does a renderer's part headlessly.
// It follows the application's MainPage, Shell and NavigationPage navigation and modal pages, creates Shell
// content pages, enables the shown pages for the platform (so their dialogs are sent) and sends
// Appearing/Disappearing as the shown page changes; it relays the activity lifecycle to the Application.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private readonly HashSet<Element> _followed = new HashSet<Element>();
        private Application _application;
        private Page _root;
        private Page _shown;
        private bool _started;

        public static int ToolbarResource { get; set; }
        public static int TabLayoutResource { get; set; }

        // The page on screen, or null before LoadApplication.
        public Page ShownPage => _shown;

        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
            application.PropertyChanging += OnApplicationPropertyChanging;
            application.PropertyChanged += OnApplicationPropertyChanged;
            application.ModalPushed += (s, e) => Refresh();
            application.ModalPopped += (s, e) => Refresh();
            application.DescendantAdded += (s, e) => Follow(e.Element);
            // A page the Shell presents (pushed, or shown again by a pop) appears before the Shell
            // tells of its navigation, which may come late or not at all when navigations overlap.
            application.PageAppearing += (s, e) => Refresh();
            Refresh();
        }

        // The device's back goes to the page on top (a modal, else the main page); unhandled, the
        // activity's own back ends it.
        public override void OnBackPressed()
        {
            var page = _application?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? _application?.MainPage;
            if (!(page?.SendBackButtonPressed() ?? false))
            {
                base.OnBackPressed();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!_started)
            {
                _started = true;
                _application?.SendStart();
            }
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            _application?.SendResume();
        }

        protected override void OnStop()
        {
            base.OnStop();
            _application?.SendSleep();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _root?.SendDisappearing();
            _shown?.SendDisappearing();
            if (_application != null)
            {
                _application.PropertyChanging -= OnApplicationPropertyChanging;
                _application.PropertyChanged -= OnApplicationPropertyChanged;
            }
        }

        // The pages leaving go while they still belong to the application.
        private void OnApplicationPropertyChanging(object sender, Xamarin.Forms.PropertyChangingEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
            {
                _shown?.SendDisappearing();
                _root?.SendDisappearing();
            }
        }

        private void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
            {
                Refresh();
            }
        }

        // Navigation of the containers the app shows.
        private void Follow(Element element)
        {
            lock (_followed)
            {
                if (!_followed.Add(element))
                {
                    return;
                }
            }
            switch (element)
            {
                case Shell shell:
                    shell.Navigated += (s, e) => Refresh();
                    break;
                case NavigationPage navigation:
                    navigation.Pushed += (s, e) => Refresh();
                    navigation.Popped += (s, e) => Refresh();
                    navigation.PoppedToRoot += (s, e) => Refresh();
                    break;
                case MultiPage<Page> tabs:
                    tabs.CurrentPageChanged += (s, e) => Refresh();
                    break;
                case FlyoutPage flyout:
                    flyout.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(FlyoutPage.Detail))
                        {
                            Refresh();
                        }
                    };
                    break;
            }
        }

        // One at a time (as Follow): the app navigates from several threads.
        private void Refresh()
        {
            lock (_followed)
            {
                RefreshShown();
            }
        }

        private void RefreshShown()
        {
            var root = _application?.MainPage;
            if (root != _root)
            {
                _shown?.SendDisappearing();
                _root?.SendDisappearing();
                _shown = null;
                _root = root;
                if (root != null)
                {
                    Follow(root);
                    root.IsPlatformEnabled = true;
                    Shown(root);
                    root.SendAppearing();
                }
            }
            if (root == null)
            {
                return;
            }
            var modal = root.Navigation.ModalStack.LastOrDefault();
            var shown = modal != null ? Shown(modal) : Shown(root);
            if (shown == _shown)
            {
                return;
            }
            _shown?.SendDisappearing();
            _shown = shown;
            shown.SendAppearing();
        }

        // The page shown inside a container, enabling each page on the way.
        private Page Shown(Page page)
        {
            Follow(page);
            page.IsPlatformEnabled = true;
            switch (page)
            {
                case Shell shell:
                    var section = shell.CurrentItem?.CurrentItem;
                    if (section == null)
                    {
                        return shell;
                    }
                    Follow(section);
                    var top = section.Stack.Count > 1 ? section.Stack[section.Stack.Count - 1] : null;
                    top ??= section.CurrentItem == null ? null : ((IShellContentController)section.CurrentItem).GetOrCreateContent();
                    return top == null ? shell : Shown(top);
                case NavigationPage navigation:
                    return navigation.CurrentPage == null ? navigation : Shown(navigation.CurrentPage);
                case MultiPage<Page> tabs:
                    return tabs.CurrentPage == null ? tabs : Shown(tabs.CurrentPage);
                case FlyoutPage flyout:
                    return flyout.Detail == null ? flyout : Shown(flyout.Detail);
                default:
                    return page;
            }
        }
    }
}
