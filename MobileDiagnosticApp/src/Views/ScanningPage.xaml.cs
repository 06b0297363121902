using MobileDiagnosticApp.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace MobileDiagnosticApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanningPage : BasePage
    {
        private ScanForDeviceViewModel _vm;

        public ScanningPage()
        {
            // The view model is created before InitializeComponent so XAML bindings resolve
            // against it on first load.
            _vm = new ScanForDeviceViewModel();

            BindingContext = _vm;

            InitializeComponent();

            DoneButton.Command = new Command(() => { Shell.Current.Navigation.PopModalAsync(); });
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Shown again after OnDisappearing: its Content and the view model's messages come back.
            if (Content == null)
            {
                // The old name scope goes, so the rebuilt tree's names register as on the first load.
                ClearValue(NameScope.NameScopeProperty);
                InitializeComponent();
                DoneButton.Command = new Command(() => { Shell.Current.Navigation.PopModalAsync(); });
                _vm.SubscribeToBLEMessages();
            }

            await _vm.StartScan();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Scanning stops when the page leaves, pairing the StartScan in OnAppearing.
            _vm.StopScan();
            _vm.UnsubscribeFromMessages();

            // Clearing Content drops the page's visual tree before the collection.
            Content = null;
            GC.Collect();
        }
    }
}
