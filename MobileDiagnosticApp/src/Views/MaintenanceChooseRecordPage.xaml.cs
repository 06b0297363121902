/*
 * Code-behind of a list page for one engine's maintenance records: a tapped record goes to the
 * view model's selection command, and then the list's selection is cleared.
 */
using MobileDiagnosticApp.Models;
using MobileDiagnosticApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileDiagnosticApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaintenanceChooseRecordPage : BasePage
    {
        private MaintenanceChooseRecordViewModel _vm;

        public MaintenanceChooseRecordPage(DisplaySession session, int engineId)
        {
            InitializeComponent();
            BindingContext = _vm = new MaintenanceChooseRecordViewModel(session, engineId);
        }

        private void HandleRecordSelect(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises this event again with null, which is ignored.
            if (e.SelectedItem == null)
            {
                return;
            }

            _vm.ItemSelectedCommand.Execute(e.SelectedItem);
            // Clearing the selection lets the same record be tapped again, since the list raises
            // the event only when its selection changes.
            RecordList.SelectedItem = null;
        }
    }
}
