/*
 * Lists sessions on a Shell page and, on tap, either opens a detail page for the session or passes
 * it to a callback. The constructors build the view model, bind the list to its Sessions and
 * attach the nested search handler. The handler swaps the list's ItemsSource for a name-filtered
 * view and restores the full list when the query is blank.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileDiagnosticApp.Controls;
using MobileDiagnosticApp.Models;
using FFImageLoading.Svg.Forms;
namespace MobileDiagnosticApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionBrowserPage : BasePage
    {
        /// <summary>
        /// When set, a tapped session goes to this callback instead of pushing a SessionDetailPage.
        /// </summary>
        private System.Action<DisplaySession> _selectionOverride;
        private ViewModels.SessionBrowserViewModel _vm;

        /// <summary>
        /// Because null cannot convert to bool, this call resolves to the callback constructor with
        /// no callback.
        /// </summary>
        public SessionBrowserPage() : this(null)
        {
        }

        public SessionBrowserPage(System.Action<DisplaySession> selectionOverride = null)
        {
            InitializeComponent();
            _selectionOverride = selectionOverride;
            // The view model's first argument is true only when no callback was supplied.
            BindingContext      = _vm = new ViewModels.SessionBrowserViewModel(_selectionOverride == null, false);

            SessionList.ItemsSource = _vm.Sessions;
            Shell.SetSearchHandler(this, new SessionSearchHandler(this));
        }

        private async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null) return;

            // The session is read from the list's SelectedItem; e.Item is only checked for null.
            var item = (sender as ListView).SelectedItem as DisplaySession;
            if (_selectionOverride != null)
            {
                _selectionOverride(item);
            }
            else
            {
                await Shell.Current.Navigation.PushAsync(new SessionDetailPage(item));
            }
            (sender as ListView).SelectedItem = null;
        }

        internal class SessionSearchHandler : SearchHandler
        {
            SessionBrowserPage _page;

            public SessionSearchHandler(SessionBrowserPage owner)
            {
                _page = owner;
                ShowsResults = false;
                SearchBoxVisibility = SearchBoxVisibility.Collapsible;
                CancelButtonColor = Color.Black;
                TextColor = Color.Black;
                BackgroundColor = Color.Gainsboro;

            }
            protected override void OnQueryChanged(string oldValue, string newValue)
            {
                base.OnQueryChanged(oldValue, newValue);
                // The filter uses case-sensitive Contains, and sessions whose Name is null never
                // match.
                if (string.IsNullOrWhiteSpace(newValue)) _page.SessionList.ItemsSource = _page._vm.Sessions;
                else _page.SessionList.ItemsSource = _page._vm.Sessions.Where(s => s.Name?.Contains(newValue) ?? false);
            }
        }

        public SessionBrowserPage(bool isMaintenance)
        {
            if (isMaintenance)
            {
                InitializeComponent();
                BindingContext = _vm = new ViewModels.SessionBrowserViewModel(false, true);

                SessionList.ItemsSource = _vm.Sessions;
                // The callback comes from the view model, so it is read only after _vm is created.
                _selectionOverride = _vm.MaintenanceSelectionOverride;
                Shell.SetSearchHandler(this, new SessionSearchHandler(this));
            }
        }
    }
}
