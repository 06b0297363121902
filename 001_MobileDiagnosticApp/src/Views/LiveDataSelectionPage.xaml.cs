namespace MobileDiagnosticApp.Views
{
    using MobileDiagnosticApp.ViewModels;
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using System.CodeDom.Compiler;
    using System.Runtime.CompilerServices;

    [XamlFilePath("Views/LiveDataSelectionPage.xaml")]
    public partial class LiveDataSelectionPage : BasePage
    {
        private LiveDataSelectionViewModel _vm;

        public LiveDataSelectionPage(int page)
        {
            // The view model must be the binding context before InitializeComponent, so bindings
            // resolve against it.
            _vm = new LiveDataSelectionViewModel(page);
            this.BindingContext = _vm;
            this.InitializeComponent();
            this.DataList.ItemSelected += DataList_ItemSelected;
        }

        private void DataList_ItemSelected(Object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }
            // Clearing the selection afterwards lets the same row toggle again on the next tap.
            // That clearing raises this event with null, which the check above ignores.
            _vm.CheckTapCommand.Execute(e.SelectedItem);

            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Runs each time the page leaves view. Afterwards the view model and content are gone, so
        /// the page cannot be shown again. The null check covers a second disappearance.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (_vm != null && !_vm.PageDeleted)
            {
                _vm.SaveActiveSensors(true);
            }
            base.OnDisappearing();
            _vm = null;
            Content = null;
            GC.Collect();
        }
    }
}
