/*
 * Shows an engine list and passes each selected engine to a command taken from the view model.
 * Setting the view model in the constructor causes the page's ItemSelectedCommand to bind to the
 * view model property of the same name, and the selection handler runs that command and then
 * clears the selection.
 */
using System.Windows.Input;
using MobileDiagnosticApp.ViewModels;
using MobileDiagnosticApp.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileDiagnosticApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaintenanceChooseEnginePage : BasePage
    {
        public const string ItemSelectedCommandPropertyName = "ItemSelectedCommand";

        public static BindableProperty ItemSelectedCommandProperty =
            BindableProperty.Create(ItemSelectedCommandPropertyName,
                typeof(ICommand),
                typeof(MaintenanceChooseEnginePage),
                null, BindingMode.OneWay);

        public MaintenanceChooseEnginePage(DisplaySession session, bool isViewHistory = false)
        {
            InitializeComponent();
            BindingContext = new MaintenanceChooseEngineViewModel(session, isViewHistory);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Rebinding on every context change keeps the command tied to whichever view model is
            // current.
            RemoveBinding(ItemSelectedCommandProperty);
            SetBinding(ItemSelectedCommandProperty, new Binding(ItemSelectedCommandPropertyName));
        }

        public ICommand ItemSelectedCommand
        {
            get { return (ICommand)GetValue(ItemSelectedCommandProperty); }
            set { SetValue(ItemSelectedCommandProperty, value); }
        }

        private void HandleEngineSelect(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }

            ICommand command = ItemSelectedCommand;
            // If no command is bound or CanExecute refuses the item, nothing runs, but the
            // selection is still cleared.
            if (command != null && command.CanExecute(e.SelectedItem))
            {
                command.Execute(e.SelectedItem);
            }

            // Clearing the selection lets the same engine be selected again; it raises the event
            // once more with a null item, which the null check above ignores.
            EngineList.SelectedItem = null;
        }
    }
}
