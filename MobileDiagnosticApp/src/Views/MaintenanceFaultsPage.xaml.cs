/*
 * Lets a list of faults hand the tapped item to a command supplied by the binding context. Each
 * time the context changes, the command property is bound again to the context's
 * "ItemSelectedCommand". A selection runs the command with the item, then clears the list's
 * selection.
 */
using System.Windows.Input;

using Xamarin.Forms;

namespace MobileDiagnosticApp.Views
{
    public partial class MaintenanceFaultsPage : BasePage
    {
        public const string ItemSelectedCommandPropertyName = "ItemSelectedCommand";
        public static BindableProperty ItemSelectedCommandProperty = BindableProperty.Create(ItemSelectedCommandPropertyName, typeof(ICommand), typeof(MaintenanceFaultsPage), null, BindingMode.OneWay);

        public MaintenanceFaultsPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Binds to the same-named property on the new context.
            RemoveBinding(MaintenanceFaultsPage.ItemSelectedCommandProperty);
            SetBinding(MaintenanceFaultsPage.ItemSelectedCommandProperty, new Binding(MaintenanceFaultsPage.ItemSelectedCommandPropertyName));
        }

        public ICommand ItemSelectedCommand
        {
            get
            {
                return (ICommand)GetValue(ItemSelectedCommandProperty);
            }
            set
            {
                SetValue(ItemSelectedCommandProperty, value);
            }
        }

        private void HandleFaultSelect(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing FaultList.SelectedItem below raises this event again with null; this return
            // ends that second pass.
            if (e.SelectedItem == null)
                return;

            if (ItemSelectedCommand != null && ItemSelectedCommand.CanExecute(e.SelectedItem))
                ItemSelectedCommand.Execute(e.SelectedItem);

            // Clearing the selection lets tapping the same fault again fire the event.
            FaultList.SelectedItem = null;
        }
    }
}
